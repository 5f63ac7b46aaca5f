/*
 * Fills the alert settings dialog with values fetched for nine alert sections: timesheets, diary,
 * deadlines, client and job fee budgets, client and job WIP budgets, credit control and quotes.
 * One shared settings object, objAlertManagerSetting, is given the connection from
 * RelateVariables.Conn and a section key, then asked to FetchData. Its string properties are then
 * copied onto that section's text box, check boxes and radio buttons before the next block
 * overwrites them. Yes/no flags are compared against the exact text "Yes", and frequency strings
 * pick one of three radio buttons per recipient group. Each block must set sqlConn and Section,
 * fetch, and then read everything it needs before the object is reused.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using System;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Net.Mail;
using RelateCommon.Functions;




namespace AlertManager
{
    public partial class frmAlertManagerDlg : System.Windows.Forms.Form
    {
        
        /// <summary>
        /// Has the (sender, EventArgs) shape of a WinForms event handler, and neither argument is
        /// read. Nothing here catches exceptions. If any FetchData call throws, the handler stops
        /// there, so the sections after it are never loaded and their controls keep whatever values
        /// they had before.
        /// </summary>
        private void frmAlertManagerDlg_Load(object sender, EventArgs e)
        {
            // The connection is assigned again at the start of every block, always from
            // RelateVariables.Conn. Each fetch therefore uses the connection as it stands when its
            // own block runs, not a copy taken at the first block.
            objAlertManagerSetting.sqlConn = RelateVariables.Conn;
            // Section is the key that selects what FetchData loads. Every property read from here
            // to the next block belongs to the shared object as it stands right after this fetch,
            // so values from an earlier section must not be read after this point.
            objAlertManagerSetting.Section = "Timesheet";
            // FetchData has to come after both sqlConn and Section are set. If it were moved above
            // them, the Timesheet controls would be filled from whatever section and connection
            // the object held before.
            objAlertManagerSetting.FetchData();
            // ExtraEmail is copied unchanged into the section's text box, with no trimming,
            // splitting or format check. Whatever text was fetched is what the user sees.
            txtEmailSendToTimesheets.Text = objAlertManagerSetting.ExtraEmail;
            // Flags are kept as text. The == test on strings is ordinal and case-sensitive, so
            // only the exact string "Yes" ticks the box; "yes", "YES", "Yes " with a trailing
            // space, "No" or null all clear it. Both branches assign Checked, so the box always
            // shows the fetched value rather than its earlier state.
            if (objAlertManagerSetting.Active == "Yes")
                chk_Timesheet.Checked = true;
            else
                chk_Timesheet.Checked = false;
            // Partner, Manager and Staff each drive one recipient-group box and are tested
            // independently. Any mix of the three can end up ticked, including none, because
            // nothing here requires at least one group.
            if (objAlertManagerSetting.Partner == "Yes")
                chk_TimesheetStaffMembersPartner.Checked = true;
            else
                chk_TimesheetStaffMembersPartner.Checked = false;
            if (objAlertManagerSetting.Manager == "Yes")
                chk_TimesheetStaffMembersManager.Checked = true;
            else
                chk_TimesheetStaffMembersManager.Checked = false;
            // Staff is the flag for the general staff group. The delivery settings for this group
            // are the properties without a suffix (SMS, EMail, Frequency), while the partner and
            // manager groups read the properties that end in Partner and Manager.
            if (objAlertManagerSetting.Staff == "Yes")
                chk_TimesheetStaffMember.Checked = true;
            else
                chk_TimesheetStaffMember.Checked = false;
            // SMS and EMail are separate flags. A group can show both channels, one, or neither,
            // and nothing here forces at least one channel to be ticked.
            if (objAlertManagerSetting.SMS == "Yes")
                chk_TimesheetBySMSStaff.Checked = true;
            else
                chk_TimesheetBySMSStaff.Checked = false;
            if (objAlertManagerSetting.EMail == "Yes")
                chk_TimesheetByEMailStaff.Checked = true;
            else
                chk_TimesheetByEMailStaff.Checked = false;
            // Frequency is matched in two steps: "Just Once" first, then "Daily". Any other value,
            // null included, falls through to the Weekly button, so a fetched "Monthly" or a
            // lower-case "daily" both select rbtnTimesheetWeeklyStaff. Only the chosen button is
            // set to true and the other two are never set to false here. Clearing them depends on
            // how the buttons are grouped.
            if (objAlertManagerSetting.Frequency == "Just Once")
                rbtnTimesheetJustOnceStaff.Checked = true;
            else if (objAlertManagerSetting.Frequency == "Daily")
                rbtnTimesheetDailyStaff.Checked = true;
            else
                rbtnTimesheetWeeklyStaff.Checked = true;
            //..Partner
            if (objAlertManagerSetting.SMSPartner == "Yes")
                chk_TimesheetBySMSPartner.Checked = true;
            else
                chk_TimesheetBySMSPartner.Checked = false;
            // The partner channels come from SMSPartner and EMailPartner, not from SMS and EMail.
            // The staff and partner groups of the same section can therefore hold different
            // channel choices from a single fetch.
            if (objAlertManagerSetting.EMailPartner == "Yes")
                chk_TimesheetByEMailPartner.Checked = true;
            else
                chk_TimesheetByEMailPartner.Checked = false;
            // FrequencyPartner is tested the same way as Frequency, with the same fall-through to
            // Weekly. Because it is a separate property, a section can, for example, alert staff
            // "Daily" and partners "Just Once".
            if (objAlertManagerSetting.FrequencyPartner == "Just Once")
                rbtnTimesheetJustOncePartner.Checked = true;
            else if (objAlertManagerSetting.FrequencyPartner == "Daily")
                rbtnTimesheetDailyPartner.Checked = true;
            else
                rbtnTimesheetWeeklyPartner.Checked = true;
            //..Manager
            if (objAlertManagerSetting.SMSManager == "Yes")
                chk_TimesheetBySMSManager.Checked = true;
            else
                chk_TimesheetBySMSManager.Checked = false;
            // Manager delivery settings come from the Manager-suffixed properties filled by the
            // same FetchData call. All three recipient groups of one section are loaded from one
            // fetch.
            if (objAlertManagerSetting.EMailManager == "Yes")
                chk_TimesheetByEMailManager.Checked = true;
            else
                chk_TimesheetByEMailManager.Checked = false;
            // FrequencyManager selects among the Timesheet manager buttons. Exactly "Just Once"
            // picks rbtnTimesheetJustOnceManager, exactly "Daily" picks rbtnTimesheetDailyManager,
            // and anything else picks the Weekly one.
            if (objAlertManagerSetting.FrequencyManager == "Just Once")
                rbtnTimesheetJustOnceManager.Checked = true;
            else if (objAlertManagerSetting.FrequencyManager == "Daily")
                rbtnTimesheetDailyManager.Checked = true;
            else
                rbtnTimesheetWeeklyManager.Checked = true;

            // The Diary block repeats the Timesheet steps on the same object. Resetting Section
            // and fetching again is what keeps the Timesheet values just copied out of the Diary
            // controls.
            objAlertManagerSetting.sqlConn = RelateVariables.Conn;
            objAlertManagerSetting.Section = "Diary";
            objAlertManagerSetting.FetchData();
            // This ExtraEmail replaces the Timesheet value inside the shared object. The Timesheet
            // text box already holds its own copy, which is why each block copies its values
            // before the next fetch.
            txtEmailSendToDiary.Text = objAlertManagerSetting.ExtraEmail;
            // chk_Diary is the section's on/off box, driven by Active. It is set on its own, apart
            // from the recipient and channel boxes below, so a section can show as switched off
            // while its other choices are still displayed.
            if (objAlertManagerSetting.Active == "Yes")
                chk_Diary.Checked = true;
            else
                chk_Diary.Checked = false;
            if (objAlertManagerSetting.Partner == "Yes")
                chk_DiaryStaffMembersPartner.Checked = true;
            else
                chk_DiaryStaffMembersPartner.Checked = false;
            if (objAlertManagerSetting.Manager == "Yes")
                chk_DiaryStaffMembersManager.Checked = true;
            else
                chk_DiaryStaffMembersManager.Checked = false;
            if (objAlertManagerSetting.Staff == "Yes")
                chk_DiaryStaffMember.Checked = true;
            else
                chk_DiaryStaffMember.Checked = false;
            if (objAlertManagerSetting.SMS == "Yes")
                chk_DiaryBySMSStaff.Checked = true;
            else
                chk_DiaryBySMSStaff.Checked = false;
            if (objAlertManagerSetting.EMail == "Yes")
                chk_DiaryByEMailStaff.Checked = true;
            else
                chk_DiaryByEMailStaff.Checked = false;
            // The Diary frequency uses the rbtnDiary buttons. For example, a Frequency of exactly
            // "Daily" checks rbtnDiaryDailyStaff, while "Weekly" or null both reach
            // rbtnDiaryWeeklyStaff through the final else.
            if (objAlertManagerSetting.Frequency == "Just Once")
                rbtnDiaryJustOnceStaff.Checked = true;
            else if (objAlertManagerSetting.Frequency == "Daily")
                rbtnDiaryDailyStaff.Checked = true;
            else
                rbtnDiaryWeeklyStaff.Checked = true;
            //..Partner
            if (objAlertManagerSetting.SMSPartner == "Yes")
                chk_DiaryBySMSPartner.Checked = true;
            else
                chk_DiaryBySMSPartner.Checked = false;
            if (objAlertManagerSetting.EMailPartner == "Yes")
                chk_DiaryByEMailPartner.Checked = true;
            else
                chk_DiaryByEMailPartner.Checked = false;
            if (objAlertManagerSetting.FrequencyPartner == "Just Once")
                rbtnDiaryJustOncePartner.Checked = true;
            else if (objAlertManagerSetting.FrequencyPartner == "Daily")
                rbtnDiaryDailyPartner.Checked = true;
            else
                rbtnDiaryWeeklyPartner.Checked = true;
            //..Manager
            if (objAlertManagerSetting.SMSManager == "Yes")
                chk_DiaryBySMSManager.Checked = true;
            else
                chk_DiaryBySMSManager.Checked = false;
            // Diary manager channels follow the same exact-"Yes" rule. A fetched "Yes" for
            // EMailManager with "No" for SMSManager leaves only chk_DiaryByEMailManager ticked.
            if (objAlertManagerSetting.EMailManager == "Yes")
                chk_DiaryByEMailManager.Checked = true;
            else
                chk_DiaryByEMailManager.Checked = false;
            if (objAlertManagerSetting.FrequencyManager == "Just Once")
                rbtnDiaryJustOnceManager.Checked = true;
            else if (objAlertManagerSetting.FrequencyManager == "Daily")
                rbtnDiaryDailyManager.Checked = true;
            else
                rbtnDiaryWeeklyManager.Checked = true;

            // The key is the plural "Deadlines". It has to match the stored key exactly, because
            // Section is only a string passed on to FetchData.
            objAlertManagerSetting.sqlConn = RelateVariables.Conn;
            objAlertManagerSetting.Section = "Deadlines";
            objAlertManagerSetting.FetchData();
            txtEmailSendToDeadlines.Text = objAlertManagerSetting.ExtraEmail;
            // Worked example for this block: Active "Yes", Partner "No", Manager "Yes", Staff
            // null, SMS "Yes", EMail "Yes", Frequency "Daily". That gives chk_Deadlines ticked,
            // the partner box cleared, the manager box ticked, the staff box cleared, both staff
            // channel boxes ticked and rbtnDeadlinesDailyStaff selected.
            if (objAlertManagerSetting.Active == "Yes")
                chk_Deadlines.Checked = true;
            else
                chk_Deadlines.Checked = false;
            if (objAlertManagerSetting.Partner == "Yes")
                chk_DeadlinesStaffMembersPartner.Checked = true;
            else
                chk_DeadlinesStaffMembersPartner.Checked = false;
            // The manager box in this block is chk_DeadlineStaffMembersManager, with no s after
            // Deadline, unlike its neighbours. Any rename or search across the Deadlines controls
            // has to include this spelling.
            if (objAlertManagerSetting.Manager == "Yes")
                chk_DeadlineStaffMembersManager.Checked = true;
            else
                chk_DeadlineStaffMembersManager.Checked = false;
            if (objAlertManagerSetting.Staff == "Yes")
                chk_DeadlinesStaffMember.Checked = true;
            else
                chk_DeadlinesStaffMember.Checked = false;
            if (objAlertManagerSetting.SMS == "Yes")
                chk_DeadlinesBySMSStaff.Checked = true;
            else
                chk_DeadlinesBySMSStaff.Checked = false;
            if (objAlertManagerSetting.EMail == "Yes")
                chk_DeadlinesByEMailStaff.Checked = true;
            else
                chk_DeadlinesByEMailStaff.Checked = false;
            // The staff frequency for deadlines lands on the rbtnDeadlines buttons. As in the
            // other blocks, only the matching button is set, and an unrecognised value selects
            // Weekly.
            if (objAlertManagerSetting.Frequency == "Just Once")
                rbtnDeadlinesJustOnceStaff.Checked = true;
            else if (objAlertManagerSetting.Frequency == "Daily")
                rbtnDeadlinesDailyStaff.Checked = true;
            else
                rbtnDeadlinesWeeklyStaff.Checked = true;
            //..Partner
            if (objAlertManagerSetting.SMSPartner == "Yes")
                chk_DeadlinesBySMSPartner.Checked = true;
            else
                chk_DeadlinesBySMSPartner.Checked = false;
            if (objAlertManagerSetting.EMailPartner == "Yes")
                chk_DeadlinesByEMailPartner.Checked = true;
            else
                chk_DeadlinesByEMailPartner.Checked = false;
            if (objAlertManagerSetting.FrequencyPartner == "Just Once")
                rbtnDeadlinesJustOncePartner.Checked = true;
            else if (objAlertManagerSetting.FrequencyPartner == "Daily")
                rbtnDeadlinesDailyPartner.Checked = true;
            else
                rbtnDeadlinesWeeklyPartner.Checked = true;
            //..Manager
            if (objAlertManagerSetting.SMSManager == "Yes")
                chk_DeadlinesBySMSManager.Checked = true;
            else
                chk_DeadlinesBySMSManager.Checked = false;
            if (objAlertManagerSetting.EMailManager == "Yes")
                chk_DeadlinesByEMailManager.Checked = true;
            else
                chk_DeadlinesByEMailManager.Checked = false;
            if (objAlertManagerSetting.FrequencyManager == "Just Once")
                rbtnDeadlinesJustOnceManager.Checked = true;
            else if (objAlertManagerSetting.FrequencyManager == "Daily")
                rbtnDeadlinesDailyManager.Checked = true;
            else
                rbtnDeadlinesWeeklyManager.Checked = true;

            // The "FeesBudget" key fills controls named ClientFees, not FeesBudget. The key and
            // the control prefix differ, so searching for one name will not find the other.
            objAlertManagerSetting.sqlConn = RelateVariables.Conn;
            objAlertManagerSetting.Section = "FeesBudget";
            objAlertManagerSetting.FetchData();
            // The extra address for this section goes to txtEmailSendToClientFeesBudget. Its name
            // carries both the ClientFees prefix and the FeesBudget key.
            txtEmailSendToClientFeesBudget.Text = objAlertManagerSetting.ExtraEmail;
            // chk_ClientFees is the on/off box for the FeesBudget section and follows the same
            // exact-"Yes" test on Active.
            if (objAlertManagerSetting.Active == "Yes")
                chk_ClientFees.Checked = true;
            else
                chk_ClientFees.Checked = false;
            if (objAlertManagerSetting.Partner == "Yes")
                chk_ClientFeesStaffMembersPartner.Checked = true;
            else
                chk_ClientFeesStaffMembersPartner.Checked = false;
            if (objAlertManagerSetting.Manager == "Yes")
                chk_ClientFeesStaffMembersManager.Checked = true;
            else
                chk_ClientFeesStaffMembersManager.Checked = false;
            if (objAlertManagerSetting.Staff == "Yes")
                chk_ClientFeesStaffMember.Checked = true;
            else
                chk_ClientFeesStaffMember.Checked = false;
            if (objAlertManagerSetting.SMS == "Yes")
                chk_ClientFeesBySMSStaff.Checked = true;
            else
                chk_ClientFeesBySMSStaff.Checked = false;
            if (objAlertManagerSetting.EMail == "Yes")
                chk_ClientFeesByEMailStaff.Checked = true;
            else
                chk_ClientFeesByEMailStaff.Checked = false;
            // The ClientFees frequency buttons take the same three-way choice. A "Just Once" value
            // checks rbtnClientFeesJustOnceStaff and leaves the others untouched by this code.
            if (objAlertManagerSetting.Frequency == "Just Once")
                rbtnClientFeesJustOnceStaff.Checked = true;
            else if (objAlertManagerSetting.Frequency == "Daily")
                rbtnClientFeesDailyStaff.Checked = true;
            else
                rbtnClientFeesWeeklyStaff.Checked = true;
            //..Partner
            if (objAlertManagerSetting.SMSPartner == "Yes")
                chk_ClientFeesBySMSPartner.Checked = true;
            else
                chk_ClientFeesBySMSPartner.Checked = false;
            if (objAlertManagerSetting.EMailPartner == "Yes")
                chk_ClientFeesByEMailPartner.Checked = true;
            else
                chk_ClientFeesByEMailPartner.Checked = false;
            if (objAlertManagerSetting.FrequencyPartner == "Just Once")
                rbtnClientFeesJustOncePartner.Checked = true;
            else if (objAlertManagerSetting.FrequencyPartner == "Daily")
                rbtnClientFeesDailyPartner.Checked = true;
            else
                rbtnClientFeesWeeklyPartner.Checked = true;
            //..Manager
            if (objAlertManagerSetting.SMSManager == "Yes")
                chk_ClientFeesBySMSManager.Checked = true;
            else
                chk_ClientFeesBySMSManager.Checked = false;
            if (objAlertManagerSetting.EMailManager == "Yes")
                chk_ClientFeesByEMailManager.Checked = true;
            else
                chk_ClientFeesByEMailManager.Checked = false;
            if (objAlertManagerSetting.FrequencyManager == "Just Once")
                rbtnClientFeesJustOnceManager.Checked = true;
            else if (objAlertManagerSetting.FrequencyManager == "Daily")
                rbtnClientFeesDailyManager.Checked = true;
            else
                rbtnClientFeesWeeklyManager.Checked = true;

            // "JobFeesBudget" pairs with the JobFees controls in the same way that "FeesBudget"
            // pairs with ClientFees. The Job and Client variants are separate keys and load
            // separately.
            objAlertManagerSetting.sqlConn = RelateVariables.Conn;
            objAlertManagerSetting.Section = "JobFeesBudget";
            objAlertManagerSetting.FetchData();
            // This text box gets only the JobFeesBudget extra address. The ClientFees one was
            // copied out before the object was refetched.
            txtEmailSendToJobFeesBudget.Text = objAlertManagerSetting.ExtraEmail;
            if (objAlertManagerSetting.Active == "Yes")
                chk_JobFees.Checked = true;
            else
                chk_JobFees.Checked = false;
            if (objAlertManagerSetting.Partner == "Yes")
                chk_JobFeesStaffMembersPartner.Checked = true;
            else
                chk_JobFeesStaffMembersPartner.Checked = false;
            if (objAlertManagerSetting.Manager == "Yes")
                chk_JobFeesStaffMembersManager.Checked = true;
            else
                chk_JobFeesStaffMembersManager.Checked = false;
            if (objAlertManagerSetting.Staff == "Yes")
                chk_JobFeesStaffMember.Checked = true;
            else
                chk_JobFeesStaffMember.Checked = false;
            if (objAlertManagerSetting.SMS == "Yes")
                chk_JobFeesBySMSStaff.Checked = true;
            else
                chk_JobFeesBySMSStaff.Checked = false;
            if (objAlertManagerSetting.EMail == "Yes")
                chk_JobFeesByEMailStaff.Checked = true;
            else
                chk_JobFeesByEMailStaff.Checked = false;
            // JobFees staff frequency uses the rbtnJobFees buttons. An unknown or null value again
            // falls to the Weekly button.
            if (objAlertManagerSetting.Frequency == "Just Once")
                rbtnJobFeesJustOnceStaff.Checked = true;
            else if (objAlertManagerSetting.Frequency == "Daily")
                rbtnJobFeesDailyStaff.Checked = true;
            else
                rbtnJobFeesWeeklyStaff.Checked = true;
            //..Partner
            if (objAlertManagerSetting.SMSPartner == "Yes")
                chk_JobFeesBySMSPartner.Checked = true;
            else
                chk_JobFeesBySMSPartner.Checked = false;
            if (objAlertManagerSetting.EMailPartner == "Yes")
                chk_JobFeesByEMailPartner.Checked = true;
            else
                chk_JobFeesByEMailPartner.Checked = false;
            if (objAlertManagerSetting.FrequencyPartner == "Just Once")
                rbtnJobFeesJustOncePartner.Checked = true;
            else if (objAlertManagerSetting.FrequencyPartner == "Daily")
                rbtnJobFeesDailyPartner.Checked = true;
            else
                rbtnJobFeesWeeklyPartner.Checked = true;
            //..Manager
            if (objAlertManagerSetting.SMSManager == "Yes")
                chk_JobFeesBySMSManager.Checked = true;
            else
                chk_JobFeesBySMSManager.Checked = false;
            if (objAlertManagerSetting.EMailManager == "Yes")
                chk_JobFeesByEMailManager.Checked = true;
            else
                chk_JobFeesByEMailManager.Checked = false;
            if (objAlertManagerSetting.FrequencyManager == "Just Once")
                rbtnJobFeesJustOnceManager.Checked = true;
            else if (objAlertManagerSetting.FrequencyManager == "Daily")
                rbtnJobFeesDailyManager.Checked = true;
            else
                rbtnJobFeesWeeklyManager.Checked = true;

            // "WIPBudget" fills the controls prefixed ClientWIP, matching the way "FeesBudget"
            // fills ClientFees.
            objAlertManagerSetting.sqlConn = RelateVariables.Conn;
            objAlertManagerSetting.Section = "WIPBudget";
            objAlertManagerSetting.FetchData();
            txtEmailSendToClientWIPBudget.Text = objAlertManagerSetting.ExtraEmail;
            // chk_ClientWIP reflects Active for the WIPBudget section. Anything other than exactly
            // "Yes" leaves it unticked.
            if (objAlertManagerSetting.Active == "Yes")
                chk_ClientWIP.Checked = true;
            else
                chk_ClientWIP.Checked = false;
            if (objAlertManagerSetting.Partner == "Yes")
                chk_ClientWIPStaffMembersPartner.Checked = true;
            else
                chk_ClientWIPStaffMembersPartner.Checked = false;
            if (objAlertManagerSetting.Manager == "Yes")
                chk_ClientWIPStaffMembersManager.Checked = true;
            else
                chk_ClientWIPStaffMembersManager.Checked = false;
            if (objAlertManagerSetting.Staff == "Yes")
                chk_ClientWIPStaffMember.Checked = true;
            else
                chk_ClientWIPStaffMember.Checked = false;
            if (objAlertManagerSetting.SMS == "Yes")
                chk_ClientWIPBySMSStaff.Checked = true;
            else
                chk_ClientWIPBySMSStaff.Checked = false;
            if (objAlertManagerSetting.EMail == "Yes")
                chk_ClientWIPByEMailStaff.Checked = true;
            else
                chk_ClientWIPByEMailStaff.Checked = false;
            // ClientWIP staff frequency follows the same first-match order, "Just Once" then
            // "Daily", with Weekly as the fallback.
            if (objAlertManagerSetting.Frequency == "Just Once")
                rbtnClientWIPJustOnceStaff.Checked = true;
            else if (objAlertManagerSetting.Frequency == "Daily")
                rbtnClientWIPDailyStaff.Checked = true;
            else
                rbtnClientWIPWeeklyStaff.Checked = true;
            //..Partner
            if (objAlertManagerSetting.SMSPartner == "Yes")
                chk_ClientWIPBySMSPartner.Checked = true;
            else
                chk_ClientWIPBySMSPartner.Checked = false;
            if (objAlertManagerSetting.EMailPartner == "Yes")
                chk_ClientWIPByEMailPartner.Checked = true;
            else
                chk_ClientWIPByEMailPartner.Checked = false;
            if (objAlertManagerSetting.FrequencyPartner == "Just Once")
                rbtnClientWIPJustOncePartner.Checked = true;
            else if (objAlertManagerSetting.FrequencyPartner == "Daily")
                rbtnClientWIPDailyPartner.Checked = true;
            else
                rbtnClientWIPWeeklyPartner.Checked = true;
            //..Manager
            if (objAlertManagerSetting.SMSManager == "Yes")
                chk_ClientWIPBySMSManager.Checked = true;
            else
                chk_ClientWIPBySMSManager.Checked = false;
            if (objAlertManagerSetting.EMailManager == "Yes")
                chk_ClientWIPByEMailManager.Checked = true;
            else
                chk_ClientWIPByEMailManager.Checked = false;
            if (objAlertManagerSetting.FrequencyManager == "Just Once")
                rbtnClientWIPJustOnceManager.Checked = true;
            else if (objAlertManagerSetting.FrequencyManager == "Daily")
                rbtnClientWIPDailyManager.Checked = true;
            else
                rbtnClientWIPWeeklyManager.Checked = true;

            // "JobWIPBudget" fills the JobWIP controls, the job-level counterpart of the
            // WIPBudget/ClientWIP block above.
            objAlertManagerSetting.sqlConn = RelateVariables.Conn;
            objAlertManagerSetting.Section = "JobWIPBudget";
            objAlertManagerSetting.FetchData();
            txtEmailSendToJobWIPBudget.Text = objAlertManagerSetting.ExtraEmail;
            if (objAlertManagerSetting.Active == "Yes")
                chk_JobWIP.Checked = true;
            else
                chk_JobWIP.Checked = false;
            if (objAlertManagerSetting.Partner == "Yes")
                chk_JobWIPStaffMembersPartner.Checked = true;
            else
                chk_JobWIPStaffMembersPartner.Checked = false;
            if (objAlertManagerSetting.Manager == "Yes")
                chk_JobWIPStaffMembersManager.Checked = true;
            else
                chk_JobWIPStaffMembersManager.Checked = false;
            if (objAlertManagerSetting.Staff == "Yes")
                chk_JobWIPStaffMember.Checked = true;
            else
                chk_JobWIPStaffMember.Checked = false;
            if (objAlertManagerSetting.SMS == "Yes")
                chk_JobWIPBySMSStaff.Checked = true;
            else
                chk_JobWIPBySMSStaff.Checked = false;
            if (objAlertManagerSetting.EMail == "Yes")
                chk_JobWIPByEMailStaff.Checked = true;
            else
                chk_JobWIPByEMailStaff.Checked = false;
            // JobWIP staff frequency selects from the rbtnJobWIP buttons by the same rule.
            if (objAlertManagerSetting.Frequency == "Just Once")
                rbtnJobWIPJustOnceStaff.Checked = true;
            else if (objAlertManagerSetting.Frequency == "Daily")
                rbtnJobWIPDailyStaff.Checked = true;
            else
                rbtnJobWIPWeeklyStaff.Checked = true;
            //..Partner
            if (objAlertManagerSetting.SMSPartner == "Yes")
                chk_JobWIPBySMSPartner.Checked = true;
            else
                chk_JobWIPBySMSPartner.Checked = false;
            if (objAlertManagerSetting.EMailPartner == "Yes")
                chk_JobWIPByEMailPartner.Checked = true;
            else
                chk_JobWIPByEMailPartner.Checked = false;
            if (objAlertManagerSetting.FrequencyPartner == "Just Once")
                rbtnJobWIPJustOncePartner.Checked = true;
            else if (objAlertManagerSetting.FrequencyPartner == "Daily")
                rbtnJobWIPDailyPartner.Checked = true;
            else
                rbtnJobWIPWeeklyPartner.Checked = true;
            //..Manager
            if (objAlertManagerSetting.SMSManager == "Yes")
                chk_JobWIPBySMSManager.Checked = true;
            else
                chk_JobWIPBySMSManager.Checked = false;
            if (objAlertManagerSetting.EMailManager == "Yes")
                chk_JobWIPByEMailManager.Checked = true;
            else
                chk_JobWIPByEMailManager.Checked = false;
            if (objAlertManagerSetting.FrequencyManager == "Just Once")
                rbtnJobWIPJustOnceManager.Checked = true;
            else if (objAlertManagerSetting.FrequencyManager == "Daily")
                rbtnJobWIPDailyManager.Checked = true;
            else
                rbtnJobWIPWeeklyManager.Checked = true;

            // The key "Credit Control" contains a space, unlike the other keys, and is matched as
            // written; "CreditControl" would be a different string. Its controls use the short
            // prefix CC, apart from the on/off box, which is chk_CreditControl.
            objAlertManagerSetting.sqlConn = RelateVariables.Conn;
            objAlertManagerSetting.Section = "Credit Control";
            objAlertManagerSetting.FetchData();
            txtEmailSendToCC.Text = objAlertManagerSetting.ExtraEmail;
            if (objAlertManagerSetting.Active == "Yes")
                chk_CreditControl.Checked = true;
            else
                chk_CreditControl.Checked = false;
            if (objAlertManagerSetting.Partner == "Yes")
                chk_CCStaffMembersPartner.Checked = true;
            else
                chk_CCStaffMembersPartner.Checked = false;
            if (objAlertManagerSetting.Manager == "Yes")
                chk_CCStaffMembersManager.Checked = true;
            else
                chk_CCStaffMembersManager.Checked = false;
            // The staff box here is chk_CCStaffMembers, plural, while most sections use
            // StaffMember in the singular. The flag it reflects is the same Staff property.
            if (objAlertManagerSetting.Staff == "Yes")
                chk_CCStaffMembers.Checked = true;
            else
                chk_CCStaffMembers.Checked = false;
            if (objAlertManagerSetting.SMS == "Yes")
                chk_CCBySMSStaff.Checked = true;
            else
                chk_CCBySMSStaff.Checked = false;
            if (objAlertManagerSetting.EMail == "Yes")
                chk_CCByEMailStaff.Checked = true;
            else
                chk_CCByEMailStaff.Checked = false;
            // Credit control staff frequency uses the rbtnCC buttons under the same Just Once,
            // Daily, otherwise Weekly rule.
            if (objAlertManagerSetting.Frequency == "Just Once")
                rbtnCCJustOnceStaff.Checked = true;
            else if (objAlertManagerSetting.Frequency == "Daily")
                rbtnCCDailyStaff.Checked = true;
            else
                rbtnCCWeeklyStaff.Checked = true;
            //..Partner
            if (objAlertManagerSetting.SMSPartner == "Yes")
                chk_CCBySMSPartner.Checked = true;
            else
                chk_CCBySMSPartner.Checked = false;
            if (objAlertManagerSetting.EMailPartner == "Yes")
                chk_CCByEMailPartner.Checked = true;
            else
                chk_CCByEMailPartner.Checked = false;
            if (objAlertManagerSetting.FrequencyPartner == "Just Once")
                rbtnCCJustOncePartner.Checked = true;
            else if (objAlertManagerSetting.FrequencyPartner == "Daily")
                rbtnCCDailyPartner.Checked = true;
            else
                rbtnCCWeeklyPartner.Checked = true;
            //..Manager
            if (objAlertManagerSetting.SMSManager == "Yes")
                chk_CCBySMSManager.Checked = true;
            else
                chk_CCBySMSManager.Checked = false;
            if (objAlertManagerSetting.EMailManager == "Yes")
                chk_CCByEMailManager.Checked = true;
            else
                chk_CCByEMailManager.Checked = false;
            // The CC manager frequency is read from FrequencyManager fetched for "Credit Control",
            // not from any earlier section, because this block refetched before reading.
            if (objAlertManagerSetting.FrequencyManager == "Just Once")
                rbtnCCJustOnceManager.Checked = true;
            else if (objAlertManagerSetting.FrequencyManager == "Daily")
                rbtnCCDailyManager.Checked = true;
            else
                rbtnCCWeeklyManager.Checked = true;

            // The Quotes block is the last one. When the handler ends, the shared object is left
            // holding the Quotes values, so any later reader of objAlertManagerSetting sees this
            // section unless it sets Section and fetches again.
            objAlertManagerSetting.sqlConn = RelateVariables.Conn;
            objAlertManagerSetting.Section = "Quotes";
            objAlertManagerSetting.FetchData();
            txtEmailSendToQuotes.Text = objAlertManagerSetting.ExtraEmail;
            if (objAlertManagerSetting.Active == "Yes")
                chk_Quotes.Checked = true;
            else
                chk_Quotes.Checked = false;
            if (objAlertManagerSetting.Partner == "Yes")
                chk_QuoteStaffMembersPartner.Checked = true;
            else
                chk_QuoteStaffMembersPartner.Checked = false;
            if (objAlertManagerSetting.Manager == "Yes")
                chk_QuoteStaffMembersManager.Checked = true;
            else
                chk_QuoteStaffMembersManager.Checked = false;
            // The staff box here is chk_QuoteStaffMembers, with Quote in the singular, while the
            // channel boxes below use the plural Quotes prefix.
            if (objAlertManagerSetting.Staff == "Yes")
                chk_QuoteStaffMembers.Checked = true;
            else
                chk_QuoteStaffMembers.Checked = false;
            if (objAlertManagerSetting.SMS == "Yes")
                chk_QuotesBySMSStaff.Checked = true;
            else
                chk_QuotesBySMSStaff.Checked = false;
            if (objAlertManagerSetting.EMail == "Yes")
                chk_QuotesByEMailStaff.Checked = true;
            else
                chk_QuotesByEMailStaff.Checked = false;
            // The Quotes radio buttons use the singular prefix rbtnQuote. Frequency values are
            // matched the same way, so exactly "Daily" selects rbtnQuoteDailyStaff.
            if (objAlertManagerSetting.Frequency == "Just Once")
                rbtnQuoteJustOnceStaff.Checked = true;
            else if (objAlertManagerSetting.Frequency == "Daily")
                rbtnQuoteDailyStaff.Checked = true;
            else
                rbtnQuoteWeeklyStaff.Checked = true;
            //..Partner
            if (objAlertManagerSetting.SMSPartner == "Yes")
                chk_QuotesBySMSPartner.Checked = true;
            else
                chk_QuotesBySMSPartner.Checked = false;
            if (objAlertManagerSetting.EMailPartner == "Yes")
                chk_QuotesByEMailPartner.Checked = true;
            else
                chk_QuotesByEMailPartner.Checked = false;
            if (objAlertManagerSetting.FrequencyPartner == "Just Once")
                rbtnQuoteJustOncePartner.Checked = true;
            else if (objAlertManagerSetting.FrequencyPartner == "Daily")
                rbtnQuoteDailyPartner.Checked = true;
            else
                rbtnQuoteWeeklyPartner.Checked = true;
            //..Manager
            if (objAlertManagerSetting.SMSManager == "Yes")
                chk_QuotesBySMSManager.Checked = true;
            else
                chk_QuotesBySMSManager.Checked = false;
            if (objAlertManagerSetting.EMailManager == "Yes")
                chk_QuotesByEMailManager.Checked = true;
            else
                chk_QuotesByEMailManager.Checked = false;
            // This is the last control set by the handler. Every block before it follows the same
            // order, so adding a new section means repeating the connection, key, fetch and read
            // steps in that order before any later block reuses the object.
            if (objAlertManagerSetting.FrequencyManager == "Just Once")
                rbtnQuoteJustOnceManager.Checked = true;
            else if (objAlertManagerSetting.FrequencyManager == "Daily")
                rbtnQuoteDailyManager.Checked = true;
            else
                rbtnQuoteWeeklyManager.Checked = true;

            
            
        }
    }
}

/*
 * Runs one full alert send pass from the main form. It stops RemTimer and connects to the SMTP
 * server; if that fails, it opens the default mail settings dialog and sends nothing. If the
 * connection works, it walks the alert types one after another. For each type, FetchSettings loads
 * that type's stored options into one shared set of ref locals, and then every recipient role that
 * is switched on calls the type's fetch method, either gated by boolSendDaily or boolSendWeekly or
 * straight away for Just Once. Each gated send first raises a form flag named for its type,
 * schedule and role. Between types the method pumps messages and advances pbrMail, and at the end
 * it turns RemTimer back on.
 */
using System.Windows.Forms;

namespace AlertManager
{
    public partial class frmMain : Form
    {
        #region Transfer All

        /// <summary>
        /// Runs one full pass over every alert type in a fixed order: Timesheet, Diary, Deadlines,
        /// FeesBudget, JobFeesBudget, WIPBudget, JobWIPBudget, Credit Control, then Quotes. The
        /// progress bar advances after each type.
        /// </summary>
        private void TransferAll()
        {
            // The two line breaks put space in the log between the entries of this pass and those
            // of the pass before, so each run starts its own block.
            RelateFunctions.WriteToLogFile("\n\n");
            // This marker is written before the timer is disabled and before any connection
            // attempt, so it appears in the log even on passes where the SMTP connection later
            // fails.
            RelateFunctions.WriteToLogFile("Transfer All Started");
            // The timer is switched off so that no tick can start a second pass while this one
            // runs. Application.DoEvents below pumps messages, so timer ticks would otherwise be
            // handled mid-pass. It is switched back on at the end of either branch, and by the
            // tick and Start Transfer handlers when a pass throws.
            RemTimer.Enabled = false;
            // lsError and lsUserLike both start empty and are handed to ConnectSmtp by ref, so
            // that method can replace either value while it tries to connect.
            string lsError = "";
            string lsUserLike = "";
            // If the connection fails, nothing is sent in this pass. The settings dialog is modal,
            // so this method blocks until the user closes it.
            if (!ConnectSmtp(ref lsError, ref lsUserLike))
            {
                // The failure is logged before the dialog opens. The log therefore records it even
                // if the user leaves the modal settings dialog open for a long time.
                RelateFunctions.WriteToLogFile("Connect to SMTP server failed");
                // A new settings dialog is built on every failed connection, so each pass that
                // cannot connect puts the prompt in front of the user again.
                frm_DefaultMailSettings frmMailSettings = new frm_DefaultMailSettings();
                frmMailSettings.ShowDialog();
                // The timer comes back on only after ShowDialog returns, so no new pass can start
                // while the dialog is open. The next tick starts a fresh pass, which calls
                // ConnectSmtp again.
                RemTimer.Enabled = true;
            }
            else
            {
                // ConnectSmtp is called once per pass, and nothing below reconnects between alert
                // types. If any fetch throws, the rest of the types are skipped, the progress bar
                // is not reset, and RemTimer stays off as far as this method is concerned.
                RelateFunctions.WriteToLogFile("Successfully connected to SMTP server");
                // These locals are shared by every alert type. Each FetchSettings call overwrites
                // them by ref, so one type's values are only valid until the next FetchSettings
                // call.
                string sendtime_staff = "";
                // sendtime_man is the single time value for managers and always goes in the fourth
                // slot of a manager fetch, with send_sms_man in the fifth.
                string sendtime_man = "";
                string send_email_staff = "";
                string send_sms_staff = "";
                string send_email_man = "";
                string send_sms_man = "";
                // send_partner is both the partner on switch and the first argument of every
                // partner fetch, so partner calls always pass the exact value that has just passed
                // the Yes check.
                string send_partner = "";
                // Partners have separate email and SMS time values, passed in the fourth and fifth
                // slots. Staff and managers have one time value followed by their SMS setting.
                string sendtime_email_partner = "";
                string sendtime_sms_partner = "";
                // The three send_when values each pick the schedule branch for one role, so the
                // same alert type can send to staff weekly and to partners daily in the same pass.
                string send_when_partner = "";
                string send_when_manager = "";
                string send_when_staff = "";
                // Every setting is matched against exact strings: "Yes", "Daily", "Weekly" and
                // "Just Once". The comparison is case-sensitive, so any other value, including an
                // empty one, sends nothing for that recipient.
                string alert_on = "";
                // DoEvents lets the form repaint and show the progress bar before the long,
                // blocking work starts.
                Application.DoEvents();
                // The progress bar moves through 1, 10, 20 and so on up to 80, then 100. It is
                // reset to 0 at the end.
                pbrMail.Value = 1; Cursor.Current = Cursors.Default;

                // Timesheet
                RelateFunctions.WriteToLogFile("Fetch Timesheet data started");
                // The first argument is the key for the stored settings of each alert type. Keys
                // must match exactly, including the space in "Credit Control" and the plural in
                // "Deadlines".
                FetchSettings("Timesheet", ref send_partner, ref sendtime_sms_partner, ref sendtime_email_partner, ref send_when_partner, ref send_email_man, ref send_sms_man, ref sendtime_man,
                              ref send_when_manager, ref send_email_staff, ref send_sms_staff, ref sendtime_staff, ref send_when_staff, ref alert_on);
                // alert_on is the master switch for the type. When it is anything but Yes, all
                // three role blocks are skipped, boolSendDaily and boolSendWeekly are never
                // called, and no flag is raised for Timesheet.
                RelateFunctions.WriteToLogFile("Fetch Timesheet data ended");
                // Within a type, the recipients are handled in order: staff, then partner, then
                // manager. Each runs only when its own "Yes" flag is set.
                if (alert_on == "Yes")
                {
                    // Staff sends depend on send_email_staff alone. send_sms_staff is not tested,
                    // so a staff SMS setting without the email flag sends nothing for this type.
                    if (send_email_staff == "Yes")
                    {
                        // A role has one schedule per alert type, so only one of the three cases
                        // can run for staff on any pass.
                        switch (send_when_staff)
                        {
                            // Example: with alert_on Yes, send_email_staff Yes and send_when_staff
                            // Daily, only this case runs, and whether Timesheet data is fetched
                            // for staff then depends only on boolSendDaily("Timesheet", "Staff").
                            case "Daily":
                                // Daily and Weekly sends are gated by boolSendDaily and
                                // boolSendWeekly, which take the alert type and the recipient
                                // role. "Just Once" has no such gate, so it runs on every pass in
                                // which it is selected.
                                if (boolSendDaily("Timesheet", "Staff"))
                                {
                                    // The flag is set before the fetch runs, so it is already true
                                    // while FetchTimesheetData executes.
                                    boolSendTimesheetDailyStaff = true;
                                    // The start and end log lines bracket each fetch, so a start
                                    // entry with no matching end entry points to the fetch that
                                    // threw.
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Daily data started");
                                    // For a staff call, the third slot carries send_email_staff,
                                    // which is Yes here, and the first two slots are empty. The
                                    // final false is used in every Daily and Weekly Timesheet
                                    // call.
                                    FetchTimesheetData("", "", send_email_staff, sendtime_staff, send_sms_staff, false);
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Daily data ended");
                                }
                                break;
                            case "Weekly":
                                // The Weekly fetch call is identical to the Daily one. The two
                                // schedules differ only in which check gates them and which flag
                                // they raise.
                                if (boolSendWeekly("Timesheet", "Staff"))
                                {
                                    // Each schedule and role has its own flag, so raising the
                                    // Weekly staff flag leaves the Daily staff flag as it was.
                                    boolSendTimesheetWeeklyStaff = true;
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Weekly data started");
                                    FetchTimesheetData("", "", send_email_staff, sendtime_staff, send_sms_staff, false);
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Weekly data ended");
                                   
                                }
                                break;
                            // Just Once raises no flag, so it is the one case where this method
                            // does not mark the send in any boolSend field.
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Timesheet Just Once data started");
                                // Timesheet marks a one-off send with the final true argument. The
                                // other alert types use separate JustOnce methods instead.
                                FetchTimesheetData("", "", send_email_staff, sendtime_staff, send_sms_staff, true);
                                // The end log line is written only if FetchTimesheetData returns
                                // normally.
                                RelateFunctions.WriteToLogFile("Fetch Timesheet Just Once data ended");

                                break;
                            default:
                                break;
                        }
                    }
                    // Partner sends pass send_partner as the first argument, and the partner's
                    // email and SMS times in the time slots. Staff sends use sendtime_staff and
                    // send_sms_staff. Manager sends pass send_email_man as the second argument.
                    if (send_partner == "Yes")
                    {
                        // The partner schedule is read from send_when_partner, separately from the
                        // staff schedule, so the partner branch runs only when its own value
                        // matches one of the three case strings exactly.
                        switch (send_when_partner)
                        {
                            case "Daily":
                                // The same type key is reused with the role Partner. Each role is
                                // checked on its own, so one role being due says nothing about
                                // another.
                                if (boolSendDaily("Timesheet", "Partner"))
                                {
                                    boolSendTimesheetDailyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Daily data started");
                                    // Of the first three slots, only the first is filled here.
                                    // That is what sets this call apart from the staff and manager
                                    // calls for the same type.
                                    FetchTimesheetData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner, false);
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("Timesheet", "Partner"))
                                {
                                    boolSendTimesheetWeeklyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Weekly data started");
                                    FetchTimesheetData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner, false);
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Weekly data ended");
                                }
                                break;
                            // As with staff, the partner Just Once case is not gated by any date
                            // check.
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Timesheet Just Once data started");
                                // The one-off Timesheet partner send goes through the same method
                                // as the scheduled send, with true in the last slot instead of a
                                // separate JustOnce method.
                                FetchTimesheetData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner, true);
                                RelateFunctions.WriteToLogFile("Fetch Timesheet Just Once data ended");

                                break;
                            default:
                                break;

                        }
                    }
                    // Manager sends are keyed on send_email_man alone. send_sms_man is passed
                    // through as data only.
                    if (send_email_man == "Yes")
                    {
                        // The manager block comes after the staff and partner blocks, so for a
                        // type where all three are due, manager data is fetched last.
                        switch (send_when_manager)
                        {
                            case "Daily":

                                // The role string here is Manager. It is paired with the same
                                // Timesheet key used for the staff and partner checks above.
                                if (boolSendDaily("Timesheet", "Manager"))
                                {
                                    boolSendTimesheetDailyManager = true;
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Daily data started");
                                    // For a manager call, send_email_man sits in the second slot,
                                    // followed by sendtime_man and send_sms_man, and the staff and
                                    // partner slots stay empty.
                                    FetchTimesheetData("", send_email_man, "", sendtime_man, send_sms_man, false);
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("Timesheet", "Manager"))
                                {
                                    boolSendTimesheetWeeklyManager = true;
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Weekly data started");
                                    FetchTimesheetData("", send_email_man, "", sendtime_man, send_sms_man, false);
                                    RelateFunctions.WriteToLogFile("Fetch Timesheet Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Timesheet Just Once data started");
                                // Like the partner one-off call, this passes true and uses the
                                // shared Timesheet fetch method.
                                FetchTimesheetData("", send_email_man, "", sendtime_man, send_sms_man, true);
                                RelateFunctions.WriteToLogFile("Fetch Timesheet Just Once data ended");

                                break;
                            default:
                                break;

                        }
                    }
                }

                // Messages are pumped here, between types, and not inside each branch. Repaints
                // and input therefore wait until all of one type's fetches have returned, unless
                // those methods pump messages themselves.
                Application.DoEvents();
                // The pointer is set back to the default after each type, so a cursor change made
                // during the fetches does not carry over into the next type.
                Cursor.Current = Cursors.Default;
                // The Timesheet step is complete. Each later step repeats the same DoEvents,
                // cursor reset and progress pattern.
                pbrMail.Value = 10;

                // Diaries
                RelateFunctions.WriteToLogFile("Fetch Diary data started");
                // Each key is also reused unchanged as the type argument to boolSendDaily and
                // boolSendWeekly below, so a renamed key has to be changed in all of these places
                // together.
                FetchSettings("Diary", ref send_partner, ref sendtime_sms_partner, ref sendtime_email_partner, ref send_when_partner, ref send_email_man, ref send_sms_man, ref sendtime_man,
                                  ref send_when_manager, ref send_email_staff, ref send_sms_staff, ref sendtime_staff, ref send_when_staff, ref alert_on);
                // If alert_on comes back as anything other than Yes, the Diary step does nothing
                // but advance the progress bar.
                RelateFunctions.WriteToLogFile("Fetch Diary data ended");
                if (alert_on == "Yes")
                {

                    if (send_email_staff == "Yes")
                    {
                        switch (send_when_staff)
                        {
                            case "Daily":
                                if (boolSendDaily("Diary", "Staff"))
                                {
                                    // The flag is raised only when the Daily check passes, so on a
                                    // pass where Diary is not due it keeps whatever value it
                                    // already had.
                                    boolSendDiaryDailyStaff = true;
                                    RelateFunctions.WriteToLogFile("Fetch Diary Daily data started");
                                    // FetchDiaryData takes five arguments and has no mode flag,
                                    // unlike FetchTimesheetData.
                                    FetchDiaryData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch Diary Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("Diary", "Staff"))
                                {
                                    boolSendDiaryWeeklyStaff = true;
                                    RelateFunctions.WriteToLogFile("Fetch Diary Weekly data started");
                                    FetchDiaryData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch Diary Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Diary Just Once data started");
                                // The one-off Diary method gets the same five staff arguments as
                                // the scheduled call. The only difference between Just Once and
                                // the other schedules is which method is called.
                                FetchDiaryDataOnce("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                RelateFunctions.WriteToLogFile("Fetch Diary Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    // The partner block runs even if the staff fetch above did nothing, because
                    // each role is tested independently.
                    if (send_partner == "Yes")
                    {
                        switch (send_when_partner)
                        {
                            case "Daily":
                                if (boolSendDaily("Diary", "Partner"))
                                {
                                    boolSendDiaryDailyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch Diary Daily data started");
                                    // Same partner argument layout as Timesheet, minus the
                                    // trailing mode flag.
                                    FetchDiaryData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch Diary Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("Diary", "Partner"))
                                {
                                    boolSendDiaryWeeklyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch Diary Weekly data started");
                                    FetchDiaryData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch Diary Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Diary Just Once data started");
                                // The partner one-off call uses FetchDiaryDataOnce, the same
                                // method as the staff one-off call, with the partner slots filled
                                // in.
                                FetchDiaryDataOnce(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                RelateFunctions.WriteToLogFile("Fetch Diary Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    // The manager branch is again keyed on send_email_man only.
                    if (send_email_man == "Yes")
                    {
                        switch (send_when_manager)
                        {
                            case "Daily":
                                if (boolSendDaily("Diary", "Manager"))
                                {
                                    boolSendDiaryDailyManager = true;
                                    RelateFunctions.WriteToLogFile("Fetch Diary Daily data started");
                                    // Manager arguments follow the Timesheet layout without the
                                    // mode flag: an empty first slot, then send_email_man, an
                                    // empty third slot, sendtime_man and send_sms_man.
                                    FetchDiaryData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch Diary Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("Diary", "Manager"))
                                {
                                    boolSendDiaryWeeklyManager = true;
                                    RelateFunctions.WriteToLogFile("Fetch Diary Weekly data started");
                                    FetchDiaryData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch Diary Weekly data ended");
                                    // Either break leaves the switch, so the Weekly manager branch
                                    // ends the same way whether or not the check passes.
                                    break;
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Diary Just Once data started");
                                FetchDiaryDataOnce("", send_email_man, "", sendtime_man, send_sms_man);
                                RelateFunctions.WriteToLogFile("Fetch Diary Just Once data ended");
                                break;
                            default:
                                break;

                        }
                    }
                }

                Application.DoEvents();
                Cursor.Current = Cursors.Default;
                // Diary is done, and the bar shows 20 while Deadlines runs.
                pbrMail.Value = 20;

                // Deadlines
                RelateFunctions.WriteToLogFile("Fetch Deadline data started");
                // The fetch methods for this type are FetchDeadLineData and
                // FetchDeadLineDataJustOnce, with a capital L, while the settings key and check
                // key are Deadlines.
                FetchSettings("Deadlines", ref send_partner, ref sendtime_sms_partner, ref sendtime_email_partner, ref send_when_partner, ref send_email_man, ref send_sms_man, ref sendtime_man,
                                  ref send_when_manager, ref send_email_staff, ref send_sms_staff, ref sendtime_staff, ref send_when_staff, ref alert_on);
                RelateFunctions.WriteToLogFile("Fetch Deadline data ended");
                if (alert_on == "Yes")
                {

                    if (send_email_staff == "Yes")
                    {
                        switch (send_when_staff)
                        {
                            case "Daily":
                                if (boolSendDaily("Deadlines", "Staff"))
                                {
                                    // Here the Daily branches raise the flag before logging, and
                                    // the Weekly branches below log first. Either way, the flag is
                                    // set before the fetch call.
                                    boolSendDeadlineDailyStaff = true;
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Daily data started");
                                    FetchDeadLineData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("Deadlines", "Staff"))
                                {
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Weekly data started");
                                    // Weekly staff flag for Deadlines, raised only after
                                    // boolSendWeekly("Deadlines", "Staff") passes.
                                    boolSendDeadlineWeeklyStaff = true;
                                    FetchDeadLineData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Deadlines Just Once data started");
                                // The one-off Deadlines method gets the same staff arguments as
                                // the scheduled call above.
                                FetchDeadLineDataJustOnce("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                RelateFunctions.WriteToLogFile("Fetch Deadlines Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    if (send_partner == "Yes")
                    {
                        switch (send_when_partner)
                        {
                            case "Daily":
                                if (boolSendDaily("Deadlines", "Partner"))
                                {
                                    boolSendDeadlineDailyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Daily data started");
                                    // Partner Deadlines fetch, with the partner email and SMS
                                    // times in slots four and five.
                                    FetchDeadLineData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("Deadlines", "Partner"))
                                {
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Weekly data started");
                                    boolSendDeadlineWeeklyPartner = true;
                                    FetchDeadLineData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Deadlines Just Once data started");
                                FetchDeadLineDataJustOnce(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                RelateFunctions.WriteToLogFile("Fetch Deadlines Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    if (send_email_man == "Yes")
                    {
                        switch (send_when_manager)
                        {
                            case "Daily":
                                if (boolSendDaily("Deadlines", "Manager"))
                                {
                                    boolSendDeadlineDailyManager = true;
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Daily data started");
                                    // Manager Deadlines fetch. It runs only after the staff and
                                    // partner blocks for Deadlines have finished.
                                    FetchDeadLineData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("Deadlines", "Manager"))
                                {
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Weekly data started");
                                    boolSendDeadlineWeeklyManager = true;
                                    FetchDeadLineData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch Deadlines Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Deadlines Just Once data started");
                                // The one-off manager send for Deadlines has no gate, so it runs
                                // on every pass in which the manager schedule is Just Once.
                                FetchDeadLineDataJustOnce("", send_email_man, "", sendtime_man, send_sms_man);
                                RelateFunctions.WriteToLogFile("Fetch Deadlines Just Once data ended");
                                break;
                            default:
                                break;

                        }
                    }
                }

                Application.DoEvents();
                Cursor.Current = Cursors.Default;
                // The bar is at 30 as fee budget processing begins.
                pbrMail.Value = 30;
                // FeesBudget
                RelateFunctions.WriteToLogFile("Fetch Feesbudget data started");
                // FeesBudget uses FetchClientFeesData and its JustOnce counterpart. JobFeesBudget
                // below has its own settings key, its own Job-suffixed flags and FetchJobFeesData.
                FetchSettings("FeesBudget", ref send_partner, ref sendtime_sms_partner, ref sendtime_email_partner, ref send_when_partner, ref send_email_man, ref send_sms_man, ref sendtime_man,
                                  ref send_when_manager, ref send_email_staff, ref send_sms_staff, ref sendtime_staff, ref send_when_staff, ref alert_on);
                RelateFunctions.WriteToLogFile("Fetch FeesBudget data ended");
                if (alert_on == "Yes")
                {

                    if (send_email_staff == "Yes")
                    {
                        switch (send_when_staff)
                        {
                            case "Daily":
                                if (boolSendDaily("FeesBudget", "Staff"))
                                {
                                    // The FeesBudget flags drop the word Budget, as in
                                    // boolSendFeesDailyStaff, so a new branch must use the exact
                                    // field name.
                                    boolSendFeesDailyStaff = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Clinet Daily data started");
                                    // Staff argument layout as in the earlier types: two empty
                                    // slots, then send_email_staff, sendtime_staff and
                                    // send_sms_staff.
                                    FetchClientFeesData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("FeesBudget", "Staff"))
                                {
                                    boolSendFeesWeeklyStaff = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Weekly data started");
                                    FetchClientFeesData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Just Once data started");
                                // The one-off client fees call takes the same arguments as the
                                // scheduled one.
                                FetchClientFeesDataJustOnce("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    if (send_partner == "Yes")
                    {
                        switch (send_when_partner)
                        {
                            case "Daily":
                                if (boolSendDaily("FeesBudget", "Partner"))
                                {
                                    boolSendFeesDailyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Clinet Daily data started");
                                    // Partner client fees fetch. send_partner, which is Yes at
                                    // this point, is the only filled slot among the first three.
                                    FetchClientFeesData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("FeesBudget", "Partner"))
                                {
                                    boolSendFeesWeeklyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Weekly data started");
                                    FetchClientFeesData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Just Once data started");
                                FetchClientFeesDataJustOnce(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    if (send_email_man == "Yes")
                    {
                        switch (send_when_manager)
                        {
                            case "Daily":
                                if (boolSendDaily("FeesBudget", "Manager"))
                                {
                                    boolSendFeesDailyManager = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Clinet Daily data started");
                                    // Manager client fees fetch, run only when send_email_man is
                                    // Yes and the FeesBudget Manager daily check passes.
                                    FetchClientFeesData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("FeesBudget", "Manager"))
                                {
                                    boolSendFeesWeeklyManager = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Weekly data started");
                                    FetchClientFeesData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Just Once data started");
                                FetchClientFeesDataJustOnce("", send_email_man, "", sendtime_man, send_sms_man);
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Just Once data ended");
                                break;
                            default:
                                break;

                        }
                    }
                }

                Application.DoEvents();
                Cursor.Current = Cursors.Default;
                // The bar is at 40 before the job fee budget type is read.
                pbrMail.Value = 40;

                // Job FeesBudget
                RelateFunctions.WriteToLogFile("Fetch Job Feesbudget data started");
                // JobFeesBudget settings are read separately from FeesBudget, so the two can be
                // switched on and scheduled independently of each other.
                FetchSettings("JobFeesBudget", ref send_partner, ref sendtime_sms_partner, ref sendtime_email_partner, ref send_when_partner, ref send_email_man, ref send_sms_man, ref sendtime_man,
                                 ref send_when_manager, ref send_email_staff, ref send_sms_staff, ref sendtime_staff, ref send_when_staff, ref alert_on);
                RelateFunctions.WriteToLogFile("Fetch Job FeesBudget data ended");
                if (alert_on == "Yes")
                {

                    if (send_email_staff == "Yes")
                    {
                        switch (send_when_staff)
                        {
                            case "Daily":
                                if (boolSendDaily("JobFeesBudget", "Staff"))
                                {
                                    // Job flags reuse the Fees names with Job after the role, for
                                    // example boolSendFeesDailyStaffJob next to
                                    // boolSendFeesDailyStaff.
                                    boolSendFeesDailyStaffJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Daily data started");
                                    // The log text for the job fee fetch starts with FeesBudget
                                    // Job, which tells it apart from the client fee entries above
                                    // in the same log.
                                    FetchJobFeesData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("JobFeesBudget", "Staff"))
                                {
                                    boolSendFeesWeeklyStaffJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Weekly data started");
                                    FetchJobFeesData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Just Once data started");
                                // The one-off job fee method gets the same staff arguments as
                                // FetchJobFeesData.
                                FetchJobFeesDataJustOnce("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    if (send_partner == "Yes")
                    {
                        switch (send_when_partner)
                        {
                            case "Daily":
                                if (boolSendDaily("JobFeesBudget", "Partner"))
                                {
                                    boolSendFeesDailyPartnerJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Daily data started");
                                    FetchJobFeesData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("JobFeesBudget", "Partner"))
                                {
                                    boolSendFeesWeeklyPartnerJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Weekly data started");
                                    FetchJobFeesData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Just Once data started");
                                // Partner one-off job fee send, with no date check and no flag.
                                FetchJobFeesDataJustOnce(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    if (send_email_man == "Yes")
                    {
                        switch (send_when_manager)
                        {
                            case "Daily":
                                if (boolSendDaily("JobFeesBudget", "Manager"))
                                {
                                    boolSendFeesDailyManagerJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Daily data started");
                                    FetchJobFeesData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("JobFeesBudget", "Manager"))
                                {
                                    boolSendFeesWeeklyManagerJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Weekly data started");
                                    FetchJobFeesData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Job Just Once data started");
                                FetchJobFeesDataJustOnce("", send_email_man, "", sendtime_man, send_sms_man);
                                RelateFunctions.WriteToLogFile("Fetch FeesBudget Client Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                }

                Application.DoEvents();
                Cursor.Current = Cursors.Default;
                // The bar is at 50 before the WIP budget type.
                pbrMail.Value = 50;
                // WIPBudget
                RelateFunctions.WriteToLogFile("Fetch WIPBudget data started");
                // WIPBudget uses FetchClientWIPData and FetchClientWIPDataJustOnce. Its flags
                // follow the pattern boolSendWIPDailyStaff.
                FetchSettings("WIPBudget", ref send_partner, ref sendtime_sms_partner, ref sendtime_email_partner, ref send_when_partner, ref send_email_man, ref send_sms_man, ref sendtime_man,
                                   ref send_when_manager, ref send_email_staff, ref send_sms_staff, ref sendtime_staff, ref send_when_staff, ref alert_on);
                RelateFunctions.WriteToLogFile("Fetch WIPBudget data ended");
                if (alert_on == "Yes")
                {

                    if (send_email_staff == "Yes")
                    {
                        switch (send_when_staff)
                        {
                            case "Daily":
                                if (boolSendDaily("WIPBudget", "Staff"))
                                {
                                    // The WIP Daily staff flag is raised before the fetch, as in
                                    // every gated branch.
                                    boolSendWIPDailyStaff = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Client Daily data started");
                                    FetchClientWIPData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Client Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("WIPBudget", "Staff"))
                                {
                                    boolSendWIPWeeklyStaff = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Weekly data started");
                                    FetchClientWIPData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Just Once data started");
                                // The one-off client WIP call takes the same arguments as the
                                // scheduled call.
                                FetchClientWIPDataJustOnce("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    if (send_partner == "Yes")
                    {
                        switch (send_when_partner)
                        {
                            case "Daily":
                                if (boolSendDaily("WIPBudget", "Partner"))
                                {
                                    boolSendWIPDailyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Client Daily data started");
                                    // Partner client WIP fetch, with the partner email and SMS
                                    // times in slots four and five.
                                    FetchClientWIPData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Client Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("WIPBudget", "Partner"))
                                {
                                    boolSendWIPWeeklyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Weekly data started");
                                    FetchClientWIPData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Just Once data started");
                                FetchClientWIPDataJustOnce(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    if (send_email_man == "Yes")
                    {
                        switch (send_when_manager)
                        {
                            case "Daily":
                                if (boolSendDaily("WIPBudget", "Manager"))
                                {
                                    boolSendWIPDailyManager = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Client Daily data started");
                                    // Manager client WIP fetch, passing send_email_man,
                                    // sendtime_man and send_sms_man.
                                    FetchClientWIPData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Client Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("WIPBudget", "Manager"))
                                {
                                    boolSendWIPWeeklyManager = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Weekly data started");
                                    FetchClientWIPData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Just Once data started");
                                FetchClientWIPDataJustOnce("", send_email_man, "", sendtime_man, send_sms_man);
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Clinet Just Once data ended");
                                break;
                            default:
                                break;

                        }
                    }
                }

                Application.DoEvents();
                Cursor.Current = Cursors.Default;
                // The bar is at 60 before the job WIP budget type.
                pbrMail.Value = 60;

                // Job WIPBudget
                RelateFunctions.WriteToLogFile("Fetch Job WIPBudget data started");
                // JobWIPBudget is loaded independently of WIPBudget. Its flags carry the Job
                // suffix, as in boolSendWIPDailyStaffJob.
                FetchSettings("JobWIPBudget", ref send_partner, ref sendtime_sms_partner, ref sendtime_email_partner, ref send_when_partner, ref send_email_man, ref send_sms_man, ref sendtime_man,
                                   ref send_when_manager, ref send_email_staff, ref send_sms_staff, ref sendtime_staff, ref send_when_staff, ref alert_on);
                RelateFunctions.WriteToLogFile("Fetch Job WIPBudget data ended");
                if (alert_on == "Yes")
                {

                    if (send_email_staff == "Yes")
                    {
                        switch (send_when_staff)

                        {
                            case "Daily":
                                if (boolSendDaily("JobWIPBudget", "Staff"))
                                {
                                    // Raised only when boolSendDaily("JobWIPBudget", "Staff")
                                    // returns true.
                                    boolSendWIPDailyStaffJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Daily data started");
                                    FetchJobWIPData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("JobWIPBudget", "Staff"))
                                {
                                    boolSendWIPWeeklyStaffJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Weekly data started");
                                    FetchJobWIPData("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Just Once data started");
                                // The one-off job WIP call takes the same staff arguments as
                                // FetchJobWIPData.
                                FetchJobWIPDataJustOnce("", "", send_email_staff, sendtime_staff, send_sms_staff);
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    if (send_partner == "Yes")
                    {
                        switch (send_when_partner)
                        {
                            case "Daily":
                                if (boolSendDaily("JobWIPBudget", "Partner"))
                                {
                                    boolSendWIPDailyPartnerJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Daily data started");
                                    // Partner job WIP fetch, with the same argument layout as the
                                    // other partner calls.
                                    FetchJobWIPData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("JobWIPBudget", "Partner"))
                                {
                                    boolSendWIPWeeklyPartnerJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Weekly data started");
                                    FetchJobWIPData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Just Once data started");
                                FetchJobWIPDataJustOnce(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    if (send_email_man == "Yes")
                    {
                        switch (send_when_manager)
                        {
                            case "Daily":
                                if (boolSendDaily("JobWIPBudget", "Manager"))
                                {
                                    boolSendWIPDailyManagerJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Daily data started");
                                    // Manager job WIP fetch, run after the staff and partner
                                    // blocks for this type.
                                    FetchJobWIPData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("JobWIPBudget", "Manager"))
                                {
                                    boolSendWIPWeeklyManagerJob = true;
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Weekly data started");
                                    FetchJobWIPData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Just Once data started");
                                FetchJobWIPDataJustOnce("", send_email_man, "", sendtime_man, send_sms_man);
                                RelateFunctions.WriteToLogFile("Fetch WIPBudget Job Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                }
                Application.DoEvents();
                Cursor.Current = Cursors.Default;
                // The bar is at 70 before Credit Control.
                pbrMail.Value = 70;

                // Credit Control
                RelateFunctions.WriteToLogFile("Fetch Credit Control data started");
                // Credit Control uses FetchCreditControlData and FetchCreditControlDataJustOnce,
                // and its flags are shortened to CC, as in boolSendCCDailyPartner.
                FetchSettings("Credit Control", ref send_partner, ref sendtime_sms_partner, ref sendtime_email_partner, ref send_when_partner, ref send_email_man, ref send_sms_man, ref sendtime_man,
                                   ref send_when_manager, ref send_email_staff, ref send_sms_staff, ref sendtime_staff, ref send_when_staff, ref alert_on);
                // Example: with alert_on Yes but send_partner and send_email_man both set to
                // something other than Yes, this type sends nothing, whatever staff options are
                // stored for it.
                RelateFunctions.WriteToLogFile("Fetch Credit Control data ended");
                if (alert_on == "Yes")
                {

                    // Credit Control has no staff branch. Only partners and managers are handled
                    // here.
                    if (send_partner == "Yes")
                    {
                        switch (send_when_partner)
                        {
                            case "Daily":
                                if (boolSendDaily("Credit Control", "Partner"))
                                {
                                    // Daily partner flag for Credit Control, raised only after the
                                    // Credit Control Partner daily check passes.
                                    boolSendCCDailyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch Credit Control Daily data started");
                                    // Partner Credit Control fetch with the usual partner argument
                                    // layout.
                                    FetchCreditControlData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch Credit Control Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("Credit Control", "Partner"))
                                {
                                    boolSendCCWeeklyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch Credit Control Weekly data started");
                                    FetchCreditControlData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch Credit Control Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Credit Control Just Once data started");
                                // The partner one-off Credit Control send runs with no gate on
                                // every pass in which it is selected.
                                FetchCreditControlDataJustOnce(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                RelateFunctions.WriteToLogFile("Fetch Credit Control Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                    if (send_email_man == "Yes")
                    {
                        switch (send_when_manager)
                        {
                            case "Daily":
                                if (boolSendDaily("Credit Control", "Manager"))
                                {
                                    boolSendCCDailyManager = true;
                                    RelateFunctions.WriteToLogFile("Fetch Credit Control Daily data started");
                                    // Manager Credit Control fetch, passing send_email_man in the
                                    // second slot.
                                    FetchCreditControlData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch Credit Control Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("Credit Control", "Manager"))
                                {
                                    boolSendCCWeeklyManager = true;
                                    RelateFunctions.WriteToLogFile("Fetch Credit Control Weekly data started");
                                    FetchCreditControlData("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch Credit Control Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Credit Control Just Once data started");
                                // The manager one-off Credit Control call uses the same arguments
                                // as the scheduled manager call.
                                FetchCreditControlDataJustOnce("", send_email_man, "", sendtime_man, send_sms_man);
                                RelateFunctions.WriteToLogFile("Fetch Credit Control Just Once data ended");
                                break;
                            default:
                                break;

                        }
                    }
                }

                Application.DoEvents();
                Cursor.Current = Cursors.Default;
                // The bar is at 80 before the final type.
                pbrMail.Value = 80;
                // Quotes is the last type and has no progress step of its own, so the bar goes
                // from 80 straight to 100 when it finishes.
                RelateFunctions.WriteToLogFile("Fetch Quotes data started");
                FetchSettings("Quotes", ref send_partner, ref sendtime_sms_partner, ref sendtime_email_partner, ref send_when_partner, ref send_email_man, ref send_sms_man, ref sendtime_man,
                                  ref send_when_manager, ref send_email_staff, ref send_sms_staff, ref sendtime_staff, ref send_when_staff, ref alert_on);
                // After this point the shared locals hold the Quotes settings until the next pass
                // reloads them.
                RelateFunctions.WriteToLogFile("Fetch Quotes data ended");
                if (alert_on == "Yes")
                {

                    // Quotes has no staff branch either.
                    if (send_partner == "Yes")
                    {
                        switch (send_when_partner)
                        {
                            case "Daily":
                                if (boolSendDaily("Quotes", "Partner"))
                                {
                                    // Quote flags use the singular Quote, as in
                                    // boolSendQuoteDailyPartner, even though the key and the fetch
                                    // methods use Quotes.
                                    boolSendQuoteDailyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch Quotes Daily data started");
                                    FetchQuotesData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch Quotes Daily data ended");
                                }
                                break;
                            case "Weekly":
                                if (boolSendWeekly("Quotes", "Partner"))
                                {
                                    boolSendQuoteWeeklyPartner = true;
                                    RelateFunctions.WriteToLogFile("Fetch Quotes Weekly data started");
                                    FetchQuotesData(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                    RelateFunctions.WriteToLogFile("Fetch Quotes Weekly data ended");
                                }
                                break;
                            case "Just Once":
                                RelateFunctions.WriteToLogFile("Fetch Quotes Just Once data started");
                                // The one-off Quotes method is FetchQuotesJustOnce, without the
                                // word Data that the other one-off method names contain.
                                FetchQuotesJustOnce(send_partner, "", "", sendtime_email_partner, sendtime_sms_partner);
                                RelateFunctions.WriteToLogFile("Fetch Quotes Just Once data ended");
                                break;
                            default:
                                break;
                        }
                    }
                        // The manager check sits inside the alert_on block, like the partner
                        // check, so it still depends on alert_on being Yes for Quotes.
                        if (send_email_man == "Yes")
                        {
                            switch (send_when_manager)
                            {
                                case "Daily":
                                    if (boolSendDaily("Quotes", "Manager"))
                                    {
                                        boolSendQuoteDailyManager = true;
                                        RelateFunctions.WriteToLogFile("Fetch Quotes Daily data started");
                                        // Manager Quotes fetch, with the manager argument layout
                                        // used for every earlier type.
                                        FetchQuotesData("", send_email_man, "", sendtime_man, send_sms_man);
                                        RelateFunctions.WriteToLogFile("Fetch Quotes Daily data ended");
                                    }
                                    break;
                                case "Weekly":
                                    if (boolSendWeekly("Quotes", "Manager"))
                                    {
                                        boolSendQuoteWeeklyManager = true;
                                        RelateFunctions.WriteToLogFile("Fetch Quotes Weekly data started");
                                        FetchQuotesData("", send_email_man, "", sendtime_man, send_sms_man);
                                        RelateFunctions.WriteToLogFile("Fetch Quotes Weekly data ended");
                                    }
                                    break;
                                case "Just Once":
                                    RelateFunctions.WriteToLogFile("Fetch Quotes Just Once data started");
                                    // The manager one-off Quotes send runs with no gate, using the
                                    // same arguments as the scheduled call.
                                    FetchQuotesJustOnce("", send_email_man, "", sendtime_man, send_sms_man);
                                    RelateFunctions.WriteToLogFile("Fetch Quotes Just Once data ended");
                                    break;
                                default:
                                    break;

                            }
                        }
                }
  

                // This final pump lets the form handle pending messages after the last Quotes
                // fetch, before the bar is filled and the timer is turned back on.
                Application.DoEvents();
                Cursor.Current = Cursors.Default;
                // The timer is re-enabled here so the next pass can start on its next tick. The
                // bar is shown full and then reset to 0 for the next run.
                pbrMail.Value = 100; RemTimer.Enabled = true; 
                pbrMail.Value = 0;
            }

        }

        #endregion

    }
}

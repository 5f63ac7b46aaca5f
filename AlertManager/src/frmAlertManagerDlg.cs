/*
 * Saves the alert manager dialog. On OK, one handler writes nine settings records, one per alert
 * section, through the single shared objAlertManagerSetting object, and then closes the form.
 * Cancel closes the form without writing anything. Each section follows the same order of steps:
 * assign the database connection, prepare the fields with InitDatabaseFields (every section except
 * the first), copy that section's text box and controls into the object as "Yes"/"No" and
 * frequency strings, then call InsertData. Because one object carries every section, each
 * assignment must come before that section's InsertData call, and any value left unassigned
 * carries over from the object's state at that point.
 */
namespace AlertManager
{
    using System;
    using System.Windows.Forms;

    public partial class frmAlertManagerDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs the nine sections in a fixed order: Timesheet, Diary, Deadlines, FeesBudget,
        /// JobFeesBudget, WIPBudget, JobWIPBudget, Credit Control, Quotes. There is no try/catch
        /// here. If any InsertData call throws, the sections already inserted stay written, the
        /// later sections are skipped, and the Close call at the end is never reached, so the
        /// dialog stays open. Of the sixteen properties assigned per section, only the three
        /// frequency properties can be left unassigned, because they are set inside if/else-if
        /// chains that have no final else.
        /// </summary>
        private void btn_OK_Click(System.Object sender, System.EventArgs e) {
            // The connection is read from the shared RelateVariables.Conn at click time, not
            // stored when the form opens. It is assigned again before every section, so each
            // InsertData uses whatever Conn holds at that moment.
            this.objAlertManagerSetting.sqlConn = RelateCommon.Functions.RelateVariables.Conn;
            // The Section string is stored exactly as written here and labels the record
            // InsertData writes. Changing its spelling would write these settings under a
            // different Section value.
            this.objAlertManagerSetting.Section = "Timesheet";
            // The recipient text is copied raw, with no trimming or validation, so an empty text
            // box passes an empty string. This first section is not preceded by
            // InitDatabaseFields, unlike the eight that follow.
            this.objAlertManagerSetting.ExtraEmail = this.txtEmailSendToTimesheets.Text;
            // Settings are stored as the strings "Yes" and "No", not as booleans. Every checkbox
            // maps through the same if/else, so each flag always gets one of those two values.
            if (this.chk_Timesheet.Checked == true) {
                this.objAlertManagerSetting.Active = "Yes";
            } else {
                this.objAlertManagerSetting.Active = "No";
            }
            // The Partner, Manager and Staff flags choose which staff roles this section
            // addresses. Each is set independently, so any combination, including all three "No",
            // is passed on as is. Example: with the partner box ticked and the manager box
            // cleared, Partner becomes "Yes" and Manager becomes "No".
            if (this.chk_TimesheetStaffMembersPartner.Checked == true) {
                this.objAlertManagerSetting.Partner = "Yes";
            } else {
                this.objAlertManagerSetting.Partner = "No";
            }
            if (this.chk_TimesheetStaffMembersManager.Checked == true) {
                this.objAlertManagerSetting.Manager = "Yes";
            } else {
                this.objAlertManagerSetting.Manager = "No";
            }
            // Staff is set from chk_TimesheetStaffMember, whose name is singular. Some later
            // sections use the plural StaffMembers form for the same role, so each section's
            // control names must be copied exactly.
            if (this.chk_TimesheetStaffMember.Checked == true) {
                this.objAlertManagerSetting.Staff = "Yes";
            } else {
                this.objAlertManagerSetting.Staff = "No";
            }
            // The EMail and SMS flags are the delivery channels for the staff recipients. The
            // partner and manager recipients have their own channel flags further down, with the
            // Partner and Manager suffixes.
            if (this.chk_TimesheetByEMailStaff.Checked == true) {
                this.objAlertManagerSetting.EMail = "Yes";
            } else {
                this.objAlertManagerSetting.EMail = "No";
            }
            if (this.chk_TimesheetBySMSStaff.Checked == true) {
                this.objAlertManagerSetting.SMS = "Yes";
            } else {
                this.objAlertManagerSetting.SMS = "No";
            }
            // Only one button in a radio group is normally checked, but the chain tests Just Once
            // first, then Daily, then Weekly, so the first checked button wins. If none is
            // checked, Frequency is not assigned and keeps the value the object held when the
            // handler started. Example: rbtnTimesheetDailyStaff checked gives Frequency = "Daily".
            if (this.rbtnTimesheetJustOnceStaff.Checked == true) {
                this.objAlertManagerSetting.Frequency = "Just Once";
            } else {
                if (this.rbtnTimesheetDailyStaff.Checked == true) {
                    this.objAlertManagerSetting.Frequency = "Daily";
                } else {
                    if (this.rbtnTimesheetWeeklyStaff.Checked == true) {
                        this.objAlertManagerSetting.Frequency = "Weekly";
                    }
                }
            }
            // The partner channel flags follow the same "Yes"/"No" mapping as the staff ones but
            // are stored in separate properties. A partner can therefore receive alerts by SMS
            // while staff receive them by email.
            if (this.chk_TimesheetByEMailPartner.Checked == true) {
                this.objAlertManagerSetting.EMailPartner = "Yes";
            } else {
                this.objAlertManagerSetting.EMailPartner = "No";
            }
            if (this.chk_TimesheetBySMSPartner.Checked == true) {
                this.objAlertManagerSetting.SMSPartner = "Yes";
            } else {
                this.objAlertManagerSetting.SMSPartner = "No";
            }
            // The partner frequency has its own radio group and property. It can differ from the
            // staff frequency, for example "Weekly" for partners and "Just Once" for staff.
            if (this.rbtnTimesheetJustOncePartner.Checked == true) {
                this.objAlertManagerSetting.FrequencyPartner = "Just Once";
            } else {
                if (this.rbtnTimesheetDailyPartner.Checked == true) {
                    this.objAlertManagerSetting.FrequencyPartner = "Daily";
                } else {
                    if (this.rbtnTimesheetWeeklyPartner.Checked == true) {
                        this.objAlertManagerSetting.FrequencyPartner = "Weekly";
                    }
                }
            }
            // The manager channel flags are the third independent set. They are written to
            // EMailManager and SMSManager whether or not the Manager recipient flag above is
            // "Yes".
            if (this.chk_TimesheetByEMailManager.Checked == true) {
                this.objAlertManagerSetting.EMailManager = "Yes";
            } else {
                this.objAlertManagerSetting.EMailManager = "No";
            }
            if (this.chk_TimesheetBySMSManager.Checked == true) {
                this.objAlertManagerSetting.SMSManager = "Yes";
            } else {
                this.objAlertManagerSetting.SMSManager = "No";
            }
            // Same precedence as the staff chain: Just Once, then Daily, then Weekly. With no
            // button checked, FrequencyManager is left unassigned.
            if (this.rbtnTimesheetJustOnceManager.Checked == true) {
                this.objAlertManagerSetting.FrequencyManager = "Just Once";
            } else {
                if (this.rbtnTimesheetDailyManager.Checked == true) {
                    this.objAlertManagerSetting.FrequencyManager = "Daily";
                } else {
                    if (this.rbtnTimesheetWeeklyManager.Checked == true) {
                        this.objAlertManagerSetting.FrequencyManager = "Weekly";
                    }
                }
            }
            // Writes the Timesheet record from the object's current state. Every value it needs
            // must already be assigned at this point, because the next lines start overwriting the
            // same object for the Diary section.
            this.objAlertManagerSetting.InsertData();

            // From here on, every section repeats the same order of steps: connection,
            // InitDatabaseFields, values, InsertData. The connection is assigned before
            // InitDatabaseFields, so that call runs with the connection already in place.
            this.objAlertManagerSetting.sqlConn = RelateCommon.Functions.RelateVariables.Conn;
            // InitDatabaseFields is called before any Diary value is assigned, so the assignments
            // below replace whatever it sets for the properties they cover. Only the frequency
            // properties can keep a value this call leaves behind.
            this.objAlertManagerSetting.InitDatabaseFields();
            // Each section reads its own recipient text box. Diary uses txtEmailSendToDiary, so
            // the text typed for Timesheet is not reused here.
            this.objAlertManagerSetting.ExtraEmail = this.txtEmailSendToDiary.Text;
            // Unlike the first section, the Section key is assigned after ExtraEmail. All of these
            // are plain property assignments made before InsertData, so their order among
            // themselves only matters if the object's setters depend on one another.
            this.objAlertManagerSetting.Section = "Diary";
            // Diary's Active flag comes from chk_Diary. The "Yes"/"No" mapping is the same as for
            // Timesheet, but the value is independent, so one section can be active while another
            // is not.
            if (this.chk_Diary.Checked == true) {
                this.objAlertManagerSetting.Active = "Yes";
            } else {
                this.objAlertManagerSetting.Active = "No";
            }
            if (this.chk_DiaryStaffMembersPartner.Checked == true) {
                this.objAlertManagerSetting.Partner = "Yes";
            } else {
                this.objAlertManagerSetting.Partner = "No";
            }
            if (this.chk_DiaryStaffMembersManager.Checked == true) {
                this.objAlertManagerSetting.Manager = "Yes";
            } else {
                this.objAlertManagerSetting.Manager = "No";
            }
            if (this.chk_DiaryStaffMember.Checked == true) {
                this.objAlertManagerSetting.Staff = "Yes";
            } else {
                this.objAlertManagerSetting.Staff = "No";
            }
            if (this.chk_DiaryByEMailStaff.Checked == true) {
                this.objAlertManagerSetting.EMail = "Yes";
            } else {
                this.objAlertManagerSetting.EMail = "No";
            }
            if (this.chk_DiaryBySMSStaff.Checked == true) {
                this.objAlertManagerSetting.SMS = "Yes";
            } else {
                this.objAlertManagerSetting.SMS = "No";
            }
            // Diary's staff frequency follows the same first-checked-wins chain. A missing
            // selection leaves Frequency as the object holds it after InitDatabaseFields, which
            // may not be the Timesheet value.
            if (this.rbtnDiaryJustOnceStaff.Checked == true) {
                this.objAlertManagerSetting.Frequency = "Just Once";
            } else {
                if (this.rbtnDiaryDailyStaff.Checked == true) {
                    this.objAlertManagerSetting.Frequency = "Daily";
                } else {
                    if (this.rbtnDiaryWeeklyStaff.Checked == true) {
                        this.objAlertManagerSetting.Frequency = "Weekly";
                    }
                }
            }
            if (this.chk_DiaryByEMailPartner.Checked == true) {
                this.objAlertManagerSetting.EMailPartner = "Yes";
            } else {
                this.objAlertManagerSetting.EMailPartner = "No";
            }
            if (this.chk_DiaryBySMSPartner.Checked == true) {
                this.objAlertManagerSetting.SMSPartner = "Yes";
            } else {
                this.objAlertManagerSetting.SMSPartner = "No";
            }
            if (this.rbtnDiaryJustOncePartner.Checked == true) {
                this.objAlertManagerSetting.FrequencyPartner = "Just Once";
            } else {
                if (this.rbtnDiaryDailyPartner.Checked == true) {
                    this.objAlertManagerSetting.FrequencyPartner = "Daily";
                } else {
                    if (this.rbtnDiaryWeeklyPartner.Checked == true) {
                        this.objAlertManagerSetting.FrequencyPartner = "Weekly";
                    }
                }
            }
            if (this.chk_DiaryByEMailManager.Checked == true) {
                this.objAlertManagerSetting.EMailManager = "Yes";
            } else {
                this.objAlertManagerSetting.EMailManager = "No";
            }
            if (this.chk_DiaryBySMSManager.Checked == true) {
                this.objAlertManagerSetting.SMSManager = "Yes";
            } else {
                this.objAlertManagerSetting.SMSManager = "No";
            }
            if (this.rbtnDiaryJustOnceManager.Checked == true) {
                this.objAlertManagerSetting.FrequencyManager = "Just Once";
            } else {
                if (this.rbtnDiaryDailyManager.Checked == true) {
                    this.objAlertManagerSetting.FrequencyManager = "Daily";
                } else {
                    if (this.rbtnDiaryWeeklyManager.Checked == true) {
                        this.objAlertManagerSetting.FrequencyManager = "Weekly";
                    }
                }
            }
            // Inserts the Diary record. It is the second of nine writes, and all of them use this
            // same object instance.
            this.objAlertManagerSetting.InsertData();

            this.objAlertManagerSetting.sqlConn = RelateCommon.Functions.RelateVariables.Conn;
            // Deadlines is prepared the same way. The connection is assigned first so that
            // InitDatabaseFields and InsertData both see it.
            this.objAlertManagerSetting.InitDatabaseFields();
            this.objAlertManagerSetting.ExtraEmail = this.txtEmailSendToDeadlines.Text;
            // Section key "Deadlines" is in the plural, and so are most of its control names.
            this.objAlertManagerSetting.Section = "Deadlines";
            if (this.chk_Deadlines.Checked == true) {
                this.objAlertManagerSetting.Active = "Yes";
            } else {
                this.objAlertManagerSetting.Active = "No";
            }
            if (this.chk_DeadlinesStaffMembersPartner.Checked == true) {
                this.objAlertManagerSetting.Partner = "Yes";
            } else {
                this.objAlertManagerSetting.Partner = "No";
            }
            // The manager control for this section is named chk_DeadlineStaffMembersManager, in
            // the singular, unlike its neighbours chk_DeadlinesStaffMembersPartner and
            // chk_DeadlinesStaffMember. Editing this block by pattern would refer to a control of
            // a different name.
            if (this.chk_DeadlineStaffMembersManager.Checked == true) {
                this.objAlertManagerSetting.Manager = "Yes";
            } else {
                this.objAlertManagerSetting.Manager = "No";
            }
            if (this.chk_DeadlinesStaffMember.Checked == true) {
                this.objAlertManagerSetting.Staff = "Yes";
            } else {
                this.objAlertManagerSetting.Staff = "No";
            }
            if (this.chk_DeadlinesByEMailStaff.Checked == true) {
                this.objAlertManagerSetting.EMail = "Yes";
            } else {
                this.objAlertManagerSetting.EMail = "No";
            }
            if (this.chk_DeadlinesBySMSStaff.Checked == true) {
                this.objAlertManagerSetting.SMS = "Yes";
            } else {
                this.objAlertManagerSetting.SMS = "No";
            }
            // The Deadlines staff frequency uses the rbtnDeadlines radio buttons. Its string
            // values are the same as in every other section: "Just Once", "Daily" or "Weekly".
            if (this.rbtnDeadlinesJustOnceStaff.Checked == true) {
                this.objAlertManagerSetting.Frequency = "Just Once";
            } else {
                if (this.rbtnDeadlinesDailyStaff.Checked == true) {
                    this.objAlertManagerSetting.Frequency = "Daily";
                } else {
                    if (this.rbtnDeadlinesWeeklyStaff.Checked == true) {
                        this.objAlertManagerSetting.Frequency = "Weekly";
                    }
                }
            }
            if (this.chk_DeadlinesByEMailPartner.Checked == true) {
                this.objAlertManagerSetting.EMailPartner = "Yes";
            } else {
                this.objAlertManagerSetting.EMailPartner = "No";
            }
            if (this.chk_DeadlinesBySMSPartner.Checked == true) {
                this.objAlertManagerSetting.SMSPartner = "Yes";
            } else {
                this.objAlertManagerSetting.SMSPartner = "No";
            }
            if (this.rbtnDeadlinesJustOncePartner.Checked == true) {
                this.objAlertManagerSetting.FrequencyPartner = "Just Once";
            } else {
                if (this.rbtnDeadlinesDailyPartner.Checked == true) {
                    this.objAlertManagerSetting.FrequencyPartner = "Daily";
                } else {
                    if (this.rbtnDeadlinesWeeklyPartner.Checked == true) {
                        this.objAlertManagerSetting.FrequencyPartner = "Weekly";
                    }
                }
            }
            if (this.chk_DeadlinesByEMailManager.Checked == true) {
                this.objAlertManagerSetting.EMailManager = "Yes";
            } else {
                this.objAlertManagerSetting.EMailManager = "No";
            }
            if (this.chk_DeadlinesBySMSManager.Checked == true) {
                this.objAlertManagerSetting.SMSManager = "Yes";
            } else {
                this.objAlertManagerSetting.SMSManager = "No";
            }
            if (this.rbtnDeadlinesJustOnceManager.Checked == true) {
                this.objAlertManagerSetting.FrequencyManager = "Just Once";
            } else {
                if (this.rbtnDeadlinesDailyManager.Checked == true) {
                    this.objAlertManagerSetting.FrequencyManager = "Daily";
                } else {
                    if (this.rbtnDeadlinesWeeklyManager.Checked == true) {
                        this.objAlertManagerSetting.FrequencyManager = "Weekly";
                    }
                }
            }
            // Inserts the Deadlines record. It is the third write.
            this.objAlertManagerSetting.InsertData();

            this.objAlertManagerSetting.sqlConn = RelateCommon.Functions.RelateVariables.Conn;
            this.objAlertManagerSetting.InitDatabaseFields();
            // The client fees section reads txtEmailSendToClientFeesBudget, but its Section key
            // below is "FeesBudget", not a name built from the control prefix ClientFees.
            this.objAlertManagerSetting.ExtraEmail = this.txtEmailSendToClientFeesBudget.Text;
            // The Section keys do not follow one naming rule. This one is "FeesBudget", while the
            // job equivalent is "JobFeesBudget" and the client WIP section is "WIPBudget". Each
            // key has to be kept exactly as written.
            this.objAlertManagerSetting.Section = "FeesBudget";
            // Client fees activity comes from chk_ClientFees. All the controls in this block use
            // the ClientFees prefix, even though the Section key drops the word Client.
            if (this.chk_ClientFees.Checked == true) {
                this.objAlertManagerSetting.Active = "Yes";
            } else {
                this.objAlertManagerSetting.Active = "No";
            }
            if (this.chk_ClientFeesStaffMembersPartner.Checked == true) {
                this.objAlertManagerSetting.Partner = "Yes";
            } else {
                this.objAlertManagerSetting.Partner = "No";
            }
            if (this.chk_ClientFeesStaffMembersManager.Checked == true) {
                this.objAlertManagerSetting.Manager = "Yes";
            } else {
                this.objAlertManagerSetting.Manager = "No";
            }
            if (this.chk_ClientFeesStaffMember.Checked == true) {
                this.objAlertManagerSetting.Staff = "Yes";
            } else {
                this.objAlertManagerSetting.Staff = "No";
            }
            if (this.chk_ClientFeesByEMailStaff.Checked == true) {
                this.objAlertManagerSetting.EMail = "Yes";
            } else {
                this.objAlertManagerSetting.EMail = "No";
            }
            if (this.chk_ClientFeesBySMSStaff.Checked == true) {
                this.objAlertManagerSetting.SMS = "Yes";
            } else {
                this.objAlertManagerSetting.SMS = "No";
            }
            // Client fees frequency for staff: the first checked radio among Just Once, Daily and
            // Weekly decides the value. If none is checked, no assignment is made.
            if (this.rbtnClientFeesJustOnceStaff.Checked == true) {
                this.objAlertManagerSetting.Frequency = "Just Once";
            } else {
                if (this.rbtnClientFeesDailyStaff.Checked == true) {
                    this.objAlertManagerSetting.Frequency = "Daily";
                } else {
                    if (this.rbtnClientFeesWeeklyStaff.Checked == true) {
                        this.objAlertManagerSetting.Frequency = "Weekly";
                    }
                }
            }
            if (this.chk_ClientFeesByEMailPartner.Checked == true) {
                this.objAlertManagerSetting.EMailPartner = "Yes";
            } else {
                this.objAlertManagerSetting.EMailPartner = "No";
            }
            if (this.chk_ClientFeesBySMSPartner.Checked == true) {
                this.objAlertManagerSetting.SMSPartner = "Yes";
            } else {
                this.objAlertManagerSetting.SMSPartner = "No";
            }
            if (this.rbtnClientFeesJustOncePartner.Checked == true) {
                this.objAlertManagerSetting.FrequencyPartner = "Just Once";
            } else {
                if (this.rbtnClientFeesDailyPartner.Checked == true) {
                    this.objAlertManagerSetting.FrequencyPartner = "Daily";
                } else {
                    if (this.rbtnClientFeesWeeklyPartner.Checked == true) {
                        this.objAlertManagerSetting.FrequencyPartner = "Weekly";
                    }
                }
            }
            if (this.chk_ClientFeesByEMailManager.Checked == true) {
                this.objAlertManagerSetting.EMailManager = "Yes";
            } else {
                this.objAlertManagerSetting.EMailManager = "No";
            }
            if (this.chk_ClientFeesBySMSManager.Checked == true) {
                this.objAlertManagerSetting.SMSManager = "Yes";
            } else {
                this.objAlertManagerSetting.SMSManager = "No";
            }
            if (this.rbtnClientFeesJustOnceManager.Checked == true) {
                this.objAlertManagerSetting.FrequencyManager = "Just Once";
            } else {
                if (this.rbtnClientFeesDailyManager.Checked == true) {
                    this.objAlertManagerSetting.FrequencyManager = "Daily";
                } else {
                    if (this.rbtnClientFeesWeeklyManager.Checked == true) {
                        this.objAlertManagerSetting.FrequencyManager = "Weekly";
                    }
                }
            }
            // Inserts the FeesBudget record. It is the fourth write.
            this.objAlertManagerSetting.InsertData();

            this.objAlertManagerSetting.sqlConn = RelateCommon.Functions.RelateVariables.Conn;
            this.objAlertManagerSetting.InitDatabaseFields();
            // The job fees section takes its extra recipient from txtEmailSendToJobFeesBudget.
            // Each section reads only its own text box.
            this.objAlertManagerSetting.ExtraEmail = this.txtEmailSendToJobFeesBudget.Text;
            // "JobFeesBudget" keeps the Job prefix, unlike the client fees key "FeesBudget" above.
            this.objAlertManagerSetting.Section = "JobFeesBudget";
            if (this.chk_JobFees.Checked == true) {
                this.objAlertManagerSetting.Active = "Yes";
            } else {
                this.objAlertManagerSetting.Active = "No";
            }
            if (this.chk_JobFeesStaffMembersPartner.Checked == true) {
                this.objAlertManagerSetting.Partner = "Yes";
            } else {
                this.objAlertManagerSetting.Partner = "No";
            }
            if (this.chk_JobFeesStaffMembersManager.Checked == true) {
                this.objAlertManagerSetting.Manager = "Yes";
            } else {
                this.objAlertManagerSetting.Manager = "No";
            }
            if (this.chk_JobFeesStaffMember.Checked == true) {
                this.objAlertManagerSetting.Staff = "Yes";
            } else {
                this.objAlertManagerSetting.Staff = "No";
            }
            if (this.chk_JobFeesByEMailStaff.Checked == true) {
                this.objAlertManagerSetting.EMail = "Yes";
            } else {
                this.objAlertManagerSetting.EMail = "No";
            }
            if (this.chk_JobFeesBySMSStaff.Checked == true) {
                this.objAlertManagerSetting.SMS = "Yes";
            } else {
                this.objAlertManagerSetting.SMS = "No";
            }
            // The job fees staff frequency chain is the same as in the other sections and is
            // driven by the rbtnJobFees buttons.
            if (this.rbtnJobFeesJustOnceStaff.Checked == true) {
                this.objAlertManagerSetting.Frequency = "Just Once";
            } else {
                if (this.rbtnJobFeesDailyStaff.Checked == true) {
                    this.objAlertManagerSetting.Frequency = "Daily";
                } else {
                    if (this.rbtnJobFeesWeeklyStaff.Checked == true) {
                        this.objAlertManagerSetting.Frequency = "Weekly";
                    }
                }
            }
            if (this.chk_JobFeesByEMailPartner.Checked == true) {
                this.objAlertManagerSetting.EMailPartner = "Yes";
            } else {
                this.objAlertManagerSetting.EMailPartner = "No";
            }
            if (this.chk_JobFeesBySMSPartner.Checked == true) {
                this.objAlertManagerSetting.SMSPartner = "Yes";
            } else {
                this.objAlertManagerSetting.SMSPartner = "No";
            }
            if (this.rbtnJobFeesJustOncePartner.Checked == true) {
                this.objAlertManagerSetting.FrequencyPartner = "Just Once";
            } else {
                if (this.rbtnJobFeesDailyPartner.Checked == true) {
                    this.objAlertManagerSetting.FrequencyPartner = "Daily";
                } else {
                    if (this.rbtnJobFeesWeeklyPartner.Checked == true) {
                        this.objAlertManagerSetting.FrequencyPartner = "Weekly";
                    }
                }
            }
            if (this.chk_JobFeesByEMailManager.Checked == true) {
                this.objAlertManagerSetting.EMailManager = "Yes";
            } else {
                this.objAlertManagerSetting.EMailManager = "No";
            }
            if (this.chk_JobFeesBySMSManager.Checked == true) {
                this.objAlertManagerSetting.SMSManager = "Yes";
            } else {
                this.objAlertManagerSetting.SMSManager = "No";
            }
            if (this.rbtnJobFeesJustOnceManager.Checked == true) {
                this.objAlertManagerSetting.FrequencyManager = "Just Once";
            } else {
                if (this.rbtnJobFeesDailyManager.Checked == true) {
                    this.objAlertManagerSetting.FrequencyManager = "Daily";
                } else {
                    if (this.rbtnJobFeesWeeklyManager.Checked == true) {
                        this.objAlertManagerSetting.FrequencyManager = "Weekly";
                    }
                }
            }
            // Inserts the JobFeesBudget record. It is the fifth write.
            this.objAlertManagerSetting.InsertData();

            this.objAlertManagerSetting.sqlConn = RelateCommon.Functions.RelateVariables.Conn;
            this.objAlertManagerSetting.InitDatabaseFields();
            // The client WIP section reads txtEmailSendToClientWIPBudget.
            this.objAlertManagerSetting.ExtraEmail = this.txtEmailSendToClientWIPBudget.Text;
            // The key is "WIPBudget" for the client WIP controls, mirroring the way "FeesBudget"
            // serves the client fees controls.
            this.objAlertManagerSetting.Section = "WIPBudget";
            // Client WIP activity comes from chk_ClientWIP. Like every Active flag, it is written
            // as "Yes" or "No" rather than left unset.
            if (this.chk_ClientWIP.Checked == true) {
                this.objAlertManagerSetting.Active = "Yes";
            } else {
                this.objAlertManagerSetting.Active = "No";
            }
            if (this.chk_ClientWIPStaffMembersPartner.Checked == true) {
                this.objAlertManagerSetting.Partner = "Yes";
            } else {
                this.objAlertManagerSetting.Partner = "No";
            }
            if (this.chk_ClientWIPStaffMembersManager.Checked == true) {
                this.objAlertManagerSetting.Manager = "Yes";
            } else {
                this.objAlertManagerSetting.Manager = "No";
            }
            if (this.chk_ClientWIPStaffMember.Checked == true) {
                this.objAlertManagerSetting.Staff = "Yes";
            } else {
                this.objAlertManagerSetting.Staff = "No";
            }
            if (this.chk_ClientWIPByEMailStaff.Checked == true) {
                this.objAlertManagerSetting.EMail = "Yes";
            } else {
                this.objAlertManagerSetting.EMail = "No";
            }
            if (this.chk_ClientWIPBySMSStaff.Checked == true) {
                this.objAlertManagerSetting.SMS = "Yes";
            } else {
                this.objAlertManagerSetting.SMS = "No";
            }
            if (this.rbtnClientWIPJustOnceStaff.Checked == true) {
                this.objAlertManagerSetting.Frequency = "Just Once";
            } else {
                if (this.rbtnClientWIPDailyStaff.Checked == true) {
                    this.objAlertManagerSetting.Frequency = "Daily";
                } else {
                    if (this.rbtnClientWIPWeeklyStaff.Checked == true) {
                        this.objAlertManagerSetting.Frequency = "Weekly";
                    }
                }
            }
            if (this.chk_ClientWIPByEMailPartner.Checked == true) {
                this.objAlertManagerSetting.EMailPartner = "Yes";
            } else {
                this.objAlertManagerSetting.EMailPartner = "No";
            }
            if (this.chk_ClientWIPBySMSPartner.Checked == true) {
                this.objAlertManagerSetting.SMSPartner = "Yes";
            } else {
                this.objAlertManagerSetting.SMSPartner = "No";
            }
            if (this.rbtnClientWIPJustOncePartner.Checked == true) {
                this.objAlertManagerSetting.FrequencyPartner = "Just Once";
            } else {
                if (this.rbtnClientWIPDailyPartner.Checked == true) {
                    this.objAlertManagerSetting.FrequencyPartner = "Daily";
                } else {
                    if (this.rbtnClientWIPWeeklyPartner.Checked == true) {
                        this.objAlertManagerSetting.FrequencyPartner = "Weekly";
                    }
                }
            }
            if (this.chk_ClientWIPByEMailManager.Checked == true) {
                this.objAlertManagerSetting.EMailManager = "Yes";
            } else {
                this.objAlertManagerSetting.EMailManager = "No";
            }
            if (this.chk_ClientWIPBySMSManager.Checked == true) {
                this.objAlertManagerSetting.SMSManager = "Yes";
            } else {
                this.objAlertManagerSetting.SMSManager = "No";
            }
            // The client WIP manager frequency uses the same precedence chain. Example: if only
            // rbtnClientWIPWeeklyManager is checked, the first two tests fail and FrequencyManager
            // becomes "Weekly".
            if (this.rbtnClientWIPJustOnceManager.Checked == true) {
                this.objAlertManagerSetting.FrequencyManager = "Just Once";
            } else {
                if (this.rbtnClientWIPDailyManager.Checked == true) {
                    this.objAlertManagerSetting.FrequencyManager = "Daily";
                } else {
                    if (this.rbtnClientWIPWeeklyManager.Checked == true) {
                        this.objAlertManagerSetting.FrequencyManager = "Weekly";
                    }
                }
            }
            // Inserts the WIPBudget record. It is the sixth write.
            this.objAlertManagerSetting.InsertData();

            this.objAlertManagerSetting.sqlConn = RelateCommon.Functions.RelateVariables.Conn;
            this.objAlertManagerSetting.InitDatabaseFields();
            // The job WIP section reads txtEmailSendToJobWIPBudget.
            this.objAlertManagerSetting.ExtraEmail = this.txtEmailSendToJobWIPBudget.Text;
            // "JobWIPBudget" pairs with "WIPBudget" in the same way "JobFeesBudget" pairs with
            // "FeesBudget".
            this.objAlertManagerSetting.Section = "JobWIPBudget";
            if (this.chk_JobWIP.Checked == true) {
                this.objAlertManagerSetting.Active = "Yes";
            } else {
                this.objAlertManagerSetting.Active = "No";
            }
            if (this.chk_JobWIPStaffMembersPartner.Checked == true) {
                this.objAlertManagerSetting.Partner = "Yes";
            } else {
                this.objAlertManagerSetting.Partner = "No";
            }
            if (this.chk_JobWIPStaffMembersManager.Checked == true) {
                this.objAlertManagerSetting.Manager = "Yes";
            } else {
                this.objAlertManagerSetting.Manager = "No";
            }
            if (this.chk_JobWIPStaffMember.Checked == true) {
                this.objAlertManagerSetting.Staff = "Yes";
            } else {
                this.objAlertManagerSetting.Staff = "No";
            }
            if (this.chk_JobWIPByEMailStaff.Checked == true) {
                this.objAlertManagerSetting.EMail = "Yes";
            } else {
                this.objAlertManagerSetting.EMail = "No";
            }
            if (this.chk_JobWIPBySMSStaff.Checked == true) {
                this.objAlertManagerSetting.SMS = "Yes";
            } else {
                this.objAlertManagerSetting.SMS = "No";
            }
            // The job WIP staff frequency follows the shared chain. An unselected group leaves
            // Frequency as the object holds it at this point.
            if (this.rbtnJobWIPJustOnceStaff.Checked == true) {
                this.objAlertManagerSetting.Frequency = "Just Once";
            } else {
                if (this.rbtnJobWIPDailyStaff.Checked == true) {
                    this.objAlertManagerSetting.Frequency = "Daily";
                } else {
                    if (this.rbtnJobWIPWeeklyStaff.Checked == true) {
                        this.objAlertManagerSetting.Frequency = "Weekly";
                    }
                }
            }
            if (this.chk_JobWIPByEMailPartner.Checked == true) {
                this.objAlertManagerSetting.EMailPartner = "Yes";
            } else {
                this.objAlertManagerSetting.EMailPartner = "No";
            }
            if (this.chk_JobWIPBySMSPartner.Checked == true) {
                this.objAlertManagerSetting.SMSPartner = "Yes";
            } else {
                this.objAlertManagerSetting.SMSPartner = "No";
            }
            if (this.rbtnJobWIPJustOncePartner.Checked == true) {
                this.objAlertManagerSetting.FrequencyPartner = "Just Once";
            } else {
                if (this.rbtnJobWIPDailyPartner.Checked == true) {
                    this.objAlertManagerSetting.FrequencyPartner = "Daily";
                } else {
                    if (this.rbtnJobWIPWeeklyPartner.Checked == true) {
                        this.objAlertManagerSetting.FrequencyPartner = "Weekly";
                    }
                }
            }
            if (this.chk_JobWIPByEMailManager.Checked == true) {
                this.objAlertManagerSetting.EMailManager = "Yes";
            } else {
                this.objAlertManagerSetting.EMailManager = "No";
            }
            if (this.chk_JobWIPBySMSManager.Checked == true) {
                this.objAlertManagerSetting.SMSManager = "Yes";
            } else {
                this.objAlertManagerSetting.SMSManager = "No";
            }
            if (this.rbtnJobWIPJustOnceManager.Checked == true) {
                this.objAlertManagerSetting.FrequencyManager = "Just Once";
            } else {
                if (this.rbtnJobWIPDailyManager.Checked == true) {
                    this.objAlertManagerSetting.FrequencyManager = "Daily";
                } else {
                    if (this.rbtnJobWIPWeeklyManager.Checked == true) {
                        this.objAlertManagerSetting.FrequencyManager = "Weekly";
                    }
                }
            }
            // Inserts the JobWIPBudget record. It is the seventh write.
            this.objAlertManagerSetting.InsertData();

            this.objAlertManagerSetting.sqlConn = RelateCommon.Functions.RelateVariables.Conn;
            this.objAlertManagerSetting.InitDatabaseFields();
            // The credit control section reads txtEmailSendToCC. Every control in this block uses
            // the short CC prefix.
            this.objAlertManagerSetting.ExtraEmail = this.txtEmailSendToCC.Text;
            // "Credit Control" is the only Section key written here with a space. It is stored
            // exactly like this, so a lookup by key must use the same spelling.
            this.objAlertManagerSetting.Section = "Credit Control";
            if (this.chk_CreditControl.Checked == true) {
                this.objAlertManagerSetting.Active = "Yes";
            } else {
                this.objAlertManagerSetting.Active = "No";
            }
            if (this.chk_CCStaffMembersPartner.Checked == true) {
                this.objAlertManagerSetting.Partner = "Yes";
            } else {
                this.objAlertManagerSetting.Partner = "No";
            }
            if (this.chk_CCStaffMembersManager.Checked == true) {
                this.objAlertManagerSetting.Manager = "Yes";
            } else {
                this.objAlertManagerSetting.Manager = "No";
            }
            // Staff is read from chk_CCStaffMembers, in the plural, where most earlier sections
            // use the singular StaffMember.
            if (this.chk_CCStaffMembers.Checked == true) {
                this.objAlertManagerSetting.Staff = "Yes";
            } else {
                this.objAlertManagerSetting.Staff = "No";
            }
            if (this.chk_CCByEMailStaff.Checked == true) {
                this.objAlertManagerSetting.EMail = "Yes";
            } else {
                this.objAlertManagerSetting.EMail = "No";
            }
            if (this.chk_CCBySMSStaff.Checked == true) {
                this.objAlertManagerSetting.SMS = "Yes";
            } else {
                this.objAlertManagerSetting.SMS = "No";
            }
            // The credit control staff frequency comes from the rbtnCC radio buttons, with the
            // same first-checked-wins order.
            if (this.rbtnCCJustOnceStaff.Checked == true) {
                this.objAlertManagerSetting.Frequency = "Just Once";
            } else {
                if (this.rbtnCCDailyStaff.Checked == true) {
                    this.objAlertManagerSetting.Frequency = "Daily";
                } else {
                    if (this.rbtnCCWeeklyStaff.Checked == true) {
                        this.objAlertManagerSetting.Frequency = "Weekly";
                    }
                }
            }
            if (this.chk_CCByEMailPartner.Checked == true) {
                this.objAlertManagerSetting.EMailPartner = "Yes";
            } else {
                this.objAlertManagerSetting.EMailPartner = "No";
            }
            if (this.chk_CCBySMSPartner.Checked == true) {
                this.objAlertManagerSetting.SMSPartner = "Yes";
            } else {
                this.objAlertManagerSetting.SMSPartner = "No";
            }
            if (this.rbtnCCJustOncePartner.Checked == true) {
                this.objAlertManagerSetting.FrequencyPartner = "Just Once";
            } else {
                if (this.rbtnCCDailyPartner.Checked == true) {
                    this.objAlertManagerSetting.FrequencyPartner = "Daily";
                } else {
                    if (this.rbtnCCWeeklyPartner.Checked == true) {
                        this.objAlertManagerSetting.FrequencyPartner = "Weekly";
                    }
                }
            }
            if (this.chk_CCByEMailManager.Checked == true) {
                this.objAlertManagerSetting.EMailManager = "Yes";
            } else {
                this.objAlertManagerSetting.EMailManager = "No";
            }
            if (this.chk_CCBySMSManager.Checked == true) {
                this.objAlertManagerSetting.SMSManager = "Yes";
            } else {
                this.objAlertManagerSetting.SMSManager = "No";
            }
            if (this.rbtnCCJustOnceManager.Checked == true) {
                this.objAlertManagerSetting.FrequencyManager = "Just Once";
            } else {
                if (this.rbtnCCDailyManager.Checked == true) {
                    this.objAlertManagerSetting.FrequencyManager = "Daily";
                } else {
                    if (this.rbtnCCWeeklyManager.Checked == true) {
                        this.objAlertManagerSetting.FrequencyManager = "Weekly";
                    }
                }
            }
            // Inserts the Credit Control record. It is the eighth write.
            this.objAlertManagerSetting.InsertData();

            this.objAlertManagerSetting.sqlConn = RelateCommon.Functions.RelateVariables.Conn;
            this.objAlertManagerSetting.InitDatabaseFields();
            // The quotes section reads txtEmailSendToQuotes.
            this.objAlertManagerSetting.ExtraEmail = this.txtEmailSendToQuotes.Text;
            this.objAlertManagerSetting.Section = "Quotes";
            if (this.chk_Quotes.Checked == true) {
                this.objAlertManagerSetting.Active = "Yes";
            } else {
                this.objAlertManagerSetting.Active = "No";
            }
            // The quotes role controls use the singular Quote prefix (chk_QuoteStaffMembersPartner
            // and others), while the channel controls below use Quotes. Both spellings must be
            // kept as they stand.
            if (this.chk_QuoteStaffMembersPartner.Checked == true) {
                this.objAlertManagerSetting.Partner = "Yes";
            } else {
                this.objAlertManagerSetting.Partner = "No";
            }
            if (this.chk_QuoteStaffMembersManager.Checked == true) {
                this.objAlertManagerSetting.Manager = "Yes";
            } else {
                this.objAlertManagerSetting.Manager = "No";
            }
            if (this.chk_QuoteStaffMembers.Checked == true) {
                this.objAlertManagerSetting.Staff = "Yes";
            } else {
                this.objAlertManagerSetting.Staff = "No";
            }
            // The quotes channel checkboxes switch back to the plural prefix,
            // chk_QuotesByEMailStaff and chk_QuotesBySMSStaff.
            if (this.chk_QuotesByEMailStaff.Checked == true) {
                this.objAlertManagerSetting.EMail = "Yes";
            } else {
                this.objAlertManagerSetting.EMail = "No";
            }
            if (this.chk_QuotesBySMSStaff.Checked == true) {
                this.objAlertManagerSetting.SMS = "Yes";
            } else {
                this.objAlertManagerSetting.SMS = "No";
            }
            // The quotes frequency buttons use the singular prefix rbtnQuote, matching the role
            // controls rather than the channel controls.
            if (this.rbtnQuoteJustOnceStaff.Checked == true) {
                this.objAlertManagerSetting.Frequency = "Just Once";
            } else {
                if (this.rbtnQuoteDailyStaff.Checked == true) {
                    this.objAlertManagerSetting.Frequency = "Daily";
                } else {
                    if (this.rbtnQuoteWeeklyStaff.Checked == true) {
                        this.objAlertManagerSetting.Frequency = "Weekly";
                    }
                }
            }
            if (this.chk_QuotesByEMailPartner.Checked == true) {
                this.objAlertManagerSetting.EMailPartner = "Yes";
            } else {
                this.objAlertManagerSetting.EMailPartner = "No";
            }
            if (this.chk_QuotesBySMSPartner.Checked == true) {
                this.objAlertManagerSetting.SMSPartner = "Yes";
            } else {
                this.objAlertManagerSetting.SMSPartner = "No";
            }
            if (this.rbtnQuoteJustOncePartner.Checked == true) {
                this.objAlertManagerSetting.FrequencyPartner = "Just Once";
            } else {
                if (this.rbtnQuoteDailyPartner.Checked == true) {
                    this.objAlertManagerSetting.FrequencyPartner = "Daily";
                } else {
                    if (this.rbtnQuoteWeeklyPartner.Checked == true) {
                        this.objAlertManagerSetting.FrequencyPartner = "Weekly";
                    }
                }
            }
            if (this.chk_QuotesByEMailManager.Checked == true) {
                this.objAlertManagerSetting.EMailManager = "Yes";
            } else {
                this.objAlertManagerSetting.EMailManager = "No";
            }
            if (this.chk_QuotesBySMSManager.Checked == true) {
                this.objAlertManagerSetting.SMSManager = "Yes";
            } else {
                this.objAlertManagerSetting.SMSManager = "No";
            }
            if (this.rbtnQuoteJustOnceManager.Checked == true) {
                this.objAlertManagerSetting.FrequencyManager = "Just Once";
            } else {
                if (this.rbtnQuoteDailyManager.Checked == true) {
                    this.objAlertManagerSetting.FrequencyManager = "Daily";
                } else {
                    if (this.rbtnQuoteWeeklyManager.Checked == true) {
                        this.objAlertManagerSetting.FrequencyManager = "Weekly";
                    }
                }
            }
            // Inserts the Quotes record. This is the ninth and last write. Adding a new section
            // means repeating the full sequence before this point, including the connection and
            // InitDatabaseFields calls.
            this.objAlertManagerSetting.InsertData();

            // The form closes only after all nine InsertData calls have returned. If any of them
            // throws, the dialog stays open.
            this.Close();
        }

        /// <summary>
        /// Closes the dialog without assigning anything to objAlertManagerSetting or calling
        /// InsertData, so no settings record is written from this button.
        /// </summary>
        private void btn_Cancel_Click(System.Object sender, System.EventArgs e) {
            this.Close();
        }
    }
}

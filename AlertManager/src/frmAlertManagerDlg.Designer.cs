namespace AlertManager
{
    partial class frmAlertManagerDlg
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlBody = new System.Windows.Forms.Panel();
            this.tabAlertManager = new System.Windows.Forms.TabControl();
            this.tbpTimesheets = new System.Windows.Forms.TabPage();
            this.panel11 = new System.Windows.Forms.Panel();
            this.txtEmailSendToTimesheets = new DevExpress.XtraEditors.TextEdit();
            this.labelControl16 = new DevExpress.XtraEditors.LabelControl();
            this.panel6 = new System.Windows.Forms.Panel();
            this.chk_Timesheet = new Relate.Controls.RelateCheckEdit();
            this.groupBox15 = new System.Windows.Forms.GroupBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.chk_TimesheetStaffMember = new Relate.Controls.RelateCheckEdit();
            this.chk_TimesheetByEMailStaff = new Relate.Controls.RelateCheckEdit();
            this.chk_TimesheetBySMSStaff = new Relate.Controls.RelateCheckEdit();
            this.rbtnTimesheetJustOnceStaff = new System.Windows.Forms.RadioButton();
            this.rbtnTimesheetWeeklyStaff = new System.Windows.Forms.RadioButton();
            this.rbtnTimesheetDailyStaff = new System.Windows.Forms.RadioButton();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.chk_TimesheetStaffMembersManager = new Relate.Controls.RelateCheckEdit();
            this.chk_TimesheetByEMailManager = new Relate.Controls.RelateCheckEdit();
            this.chk_TimesheetBySMSManager = new Relate.Controls.RelateCheckEdit();
            this.rbtnTimesheetWeeklyManager = new System.Windows.Forms.RadioButton();
            this.rbtnTimesheetJustOnceManager = new System.Windows.Forms.RadioButton();
            this.rbtnTimesheetDailyManager = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.chk_TimesheetStaffMembersPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_TimesheetByEMailPartner = new Relate.Controls.RelateCheckEdit();
            this.rbtnTimesheetWeeklyPartner = new System.Windows.Forms.RadioButton();
            this.chk_TimesheetBySMSPartner = new Relate.Controls.RelateCheckEdit();
            this.rbtnTimesheetDailyPartner = new System.Windows.Forms.RadioButton();
            this.rbtnTimesheetJustOncePartner = new System.Windows.Forms.RadioButton();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.tbpDiary = new System.Windows.Forms.TabPage();
            this.panel12 = new System.Windows.Forms.Panel();
            this.txtEmailSendToDiary = new DevExpress.XtraEditors.TextEdit();
            this.labelControl17 = new DevExpress.XtraEditors.LabelControl();
            this.panel7 = new System.Windows.Forms.Panel();
            this.chk_Diary = new Relate.Controls.RelateCheckEdit();
            this.groupBox16 = new System.Windows.Forms.GroupBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.chk_DiaryStaffMember = new Relate.Controls.RelateCheckEdit();
            this.chk_DiaryByEMailStaff = new Relate.Controls.RelateCheckEdit();
            this.rbtnDiaryJustOnceStaff = new System.Windows.Forms.RadioButton();
            this.rbtnDiaryWeeklyStaff = new System.Windows.Forms.RadioButton();
            this.rbtnDiaryDailyStaff = new System.Windows.Forms.RadioButton();
            this.chk_DiaryBySMSStaff = new Relate.Controls.RelateCheckEdit();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.chk_DiaryStaffMembersManager = new Relate.Controls.RelateCheckEdit();
            this.chk_DiaryByEMailManager = new Relate.Controls.RelateCheckEdit();
            this.chk_DiaryBySMSManager = new Relate.Controls.RelateCheckEdit();
            this.rbtnDiaryJustOnceManager = new System.Windows.Forms.RadioButton();
            this.rbtnDiaryWeeklyManager = new System.Windows.Forms.RadioButton();
            this.rbtnDiaryDailyManager = new System.Windows.Forms.RadioButton();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.chk_DiaryStaffMembersPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_DiaryByEMailPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_DiaryBySMSPartner = new Relate.Controls.RelateCheckEdit();
            this.rbtnDiaryJustOncePartner = new System.Windows.Forms.RadioButton();
            this.rbtnDiaryWeeklyPartner = new System.Windows.Forms.RadioButton();
            this.rbtnDiaryDailyPartner = new System.Windows.Forms.RadioButton();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.tbpDeadlines = new System.Windows.Forms.TabPage();
            this.panel13 = new System.Windows.Forms.Panel();
            this.txtEmailSendToDeadlines = new DevExpress.XtraEditors.TextEdit();
            this.labelControl18 = new DevExpress.XtraEditors.LabelControl();
            this.panel8 = new System.Windows.Forms.Panel();
            this.chk_Deadlines = new Relate.Controls.RelateCheckEdit();
            this.groupBox17 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.chk_DeadlinesStaffMember = new Relate.Controls.RelateCheckEdit();
            this.chk_DeadlinesByEMailStaff = new Relate.Controls.RelateCheckEdit();
            this.rbtnDeadlinesWeeklyStaff = new System.Windows.Forms.RadioButton();
            this.rbtnDeadlinesJustOnceStaff = new System.Windows.Forms.RadioButton();
            this.chk_DeadlinesBySMSStaff = new Relate.Controls.RelateCheckEdit();
            this.rbtnDeadlinesDailyStaff = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chk_DeadlineStaffMembersManager = new Relate.Controls.RelateCheckEdit();
            this.chk_DeadlinesByEMailManager = new Relate.Controls.RelateCheckEdit();
            this.chk_DeadlinesBySMSManager = new Relate.Controls.RelateCheckEdit();
            this.rbtnDeadlinesJustOnceManager = new System.Windows.Forms.RadioButton();
            this.rbtnDeadlinesDailyManager = new System.Windows.Forms.RadioButton();
            this.rbtnDeadlinesWeeklyManager = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chk_DeadlinesStaffMembersPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_DeadlinesByEMailPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_DeadlinesBySMSPartner = new Relate.Controls.RelateCheckEdit();
            this.rbtnDeadlinesJustOncePartner = new System.Windows.Forms.RadioButton();
            this.rbtnDeadlinesDailyPartner = new System.Windows.Forms.RadioButton();
            this.rbtnDeadlinesWeeklyPartner = new System.Windows.Forms.RadioButton();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl9 = new DevExpress.XtraEditors.LabelControl();
            this.tbpClientFeesBudget = new System.Windows.Forms.TabPage();
            this.panel14 = new System.Windows.Forms.Panel();
            this.txtEmailSendToClientFeesBudget = new DevExpress.XtraEditors.TextEdit();
            this.labelControl19 = new DevExpress.XtraEditors.LabelControl();
            this.panel9 = new System.Windows.Forms.Panel();
            this.chk_ClientFees = new Relate.Controls.RelateCheckEdit();
            this.groupBox18 = new System.Windows.Forms.GroupBox();
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.chk_ClientFeesStaffMember = new Relate.Controls.RelateCheckEdit();
            this.chk_ClientFeesByEMailStaff = new Relate.Controls.RelateCheckEdit();
            this.rbtnClientFeesWeeklyStaff = new System.Windows.Forms.RadioButton();
            this.rbtnClientFeesJustOnceStaff = new System.Windows.Forms.RadioButton();
            this.chk_ClientFeesBySMSStaff = new Relate.Controls.RelateCheckEdit();
            this.rbtnClientFeesDailyStaff = new System.Windows.Forms.RadioButton();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.chk_ClientFeesStaffMembersManager = new Relate.Controls.RelateCheckEdit();
            this.chk_ClientFeesByEMailManager = new Relate.Controls.RelateCheckEdit();
            this.chk_ClientFeesBySMSManager = new Relate.Controls.RelateCheckEdit();
            this.rbtnClientFeesJustOnceManager = new System.Windows.Forms.RadioButton();
            this.rbtnClientFeesDailyManager = new System.Windows.Forms.RadioButton();
            this.rbtnClientFeesWeeklyManager = new System.Windows.Forms.RadioButton();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.chk_ClientFeesStaffMembersPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_ClientFeesByEMailPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_ClientFeesBySMSPartner = new Relate.Controls.RelateCheckEdit();
            this.rbtnClientFeesJustOncePartner = new System.Windows.Forms.RadioButton();
            this.rbtnClientFeesDailyPartner = new System.Windows.Forms.RadioButton();
            this.rbtnClientFeesWeeklyPartner = new System.Windows.Forms.RadioButton();
            this.labelControl10 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl11 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl12 = new DevExpress.XtraEditors.LabelControl();
            this.tbpClientWIPBudget = new System.Windows.Forms.TabPage();
            this.panel15 = new System.Windows.Forms.Panel();
            this.txtEmailSendToClientWIPBudget = new DevExpress.XtraEditors.TextEdit();
            this.labelControl20 = new DevExpress.XtraEditors.LabelControl();
            this.panel10 = new System.Windows.Forms.Panel();
            this.chk_ClientWIP = new Relate.Controls.RelateCheckEdit();
            this.groupBox19 = new System.Windows.Forms.GroupBox();
            this.groupBox20 = new System.Windows.Forms.GroupBox();
            this.chk_ClientWIPStaffMember = new Relate.Controls.RelateCheckEdit();
            this.chk_ClientWIPByEMailStaff = new Relate.Controls.RelateCheckEdit();
            this.rbtnClientWIPJustOnceStaff = new System.Windows.Forms.RadioButton();
            this.rbtnClientWIPWeeklyStaff = new System.Windows.Forms.RadioButton();
            this.rbtnClientWIPDailyStaff = new System.Windows.Forms.RadioButton();
            this.chk_ClientWIPBySMSStaff = new Relate.Controls.RelateCheckEdit();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.chk_ClientWIPStaffMembersManager = new Relate.Controls.RelateCheckEdit();
            this.chk_ClientWIPByEMailManager = new Relate.Controls.RelateCheckEdit();
            this.chk_ClientWIPBySMSManager = new Relate.Controls.RelateCheckEdit();
            this.rbtnClientWIPJustOnceManager = new System.Windows.Forms.RadioButton();
            this.rbtnClientWIPDailyManager = new System.Windows.Forms.RadioButton();
            this.rbtnClientWIPWeeklyManager = new System.Windows.Forms.RadioButton();
            this.groupBox13 = new System.Windows.Forms.GroupBox();
            this.chk_ClientWIPStaffMembersPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_ClientWIPByEMailPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_ClientWIPBySMSPartner = new Relate.Controls.RelateCheckEdit();
            this.rbtnClientWIPJustOncePartner = new System.Windows.Forms.RadioButton();
            this.rbtnClientWIPDailyPartner = new System.Windows.Forms.RadioButton();
            this.rbtnClientWIPWeeklyPartner = new System.Windows.Forms.RadioButton();
            this.labelControl13 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl14 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl15 = new DevExpress.XtraEditors.LabelControl();
            this.tbpJobFeesBuget = new System.Windows.Forms.TabPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.txtEmailSendToJobFeesBudget = new DevExpress.XtraEditors.TextEdit();
            this.labelControl33 = new DevExpress.XtraEditors.LabelControl();
            this.panel4 = new System.Windows.Forms.Panel();
            this.chk_JobFees = new Relate.Controls.RelateCheckEdit();
            this.groupBox33 = new System.Windows.Forms.GroupBox();
            this.groupBox34 = new System.Windows.Forms.GroupBox();
            this.chk_JobFeesStaffMember = new Relate.Controls.RelateCheckEdit();
            this.chk_JobFeesByEMailStaff = new Relate.Controls.RelateCheckEdit();
            this.rbtnJobFeesJustOnceStaff = new System.Windows.Forms.RadioButton();
            this.rbtnJobFeesWeeklyStaff = new System.Windows.Forms.RadioButton();
            this.rbtnJobFeesDailyStaff = new System.Windows.Forms.RadioButton();
            this.chk_JobFeesBySMSStaff = new Relate.Controls.RelateCheckEdit();
            this.groupBox35 = new System.Windows.Forms.GroupBox();
            this.chk_JobFeesStaffMembersManager = new Relate.Controls.RelateCheckEdit();
            this.chk_JobFeesByEMailManager = new Relate.Controls.RelateCheckEdit();
            this.chk_JobFeesBySMSManager = new Relate.Controls.RelateCheckEdit();
            this.rbtnJobFeesJustOnceManager = new System.Windows.Forms.RadioButton();
            this.rbtnJobFeesDailyManager = new System.Windows.Forms.RadioButton();
            this.rbtnJobFeesWeeklyManager = new System.Windows.Forms.RadioButton();
            this.groupBox36 = new System.Windows.Forms.GroupBox();
            this.chk_JobFeesStaffMembersPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_JobFeesByEMailPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_JobFeesBySMSPartner = new Relate.Controls.RelateCheckEdit();
            this.rbtnJobFeesJustOncePartner = new System.Windows.Forms.RadioButton();
            this.rbtnJobFeesDailyPartner = new System.Windows.Forms.RadioButton();
            this.rbtnJobFeesWeeklyPartner = new System.Windows.Forms.RadioButton();
            this.labelControl34 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl35 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl36 = new DevExpress.XtraEditors.LabelControl();
            this.tbpJobWIPBudget = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtEmailSendToJobWIPBudget = new DevExpress.XtraEditors.TextEdit();
            this.labelControl29 = new DevExpress.XtraEditors.LabelControl();
            this.panel2 = new System.Windows.Forms.Panel();
            this.chk_JobWIP = new Relate.Controls.RelateCheckEdit();
            this.groupBox29 = new System.Windows.Forms.GroupBox();
            this.groupBox30 = new System.Windows.Forms.GroupBox();
            this.chk_JobWIPStaffMember = new Relate.Controls.RelateCheckEdit();
            this.chk_JobWIPByEMailStaff = new Relate.Controls.RelateCheckEdit();
            this.rbtnJobWIPJustOnceStaff = new System.Windows.Forms.RadioButton();
            this.rbtnJobWIPWeeklyStaff = new System.Windows.Forms.RadioButton();
            this.rbtnJobWIPDailyStaff = new System.Windows.Forms.RadioButton();
            this.chk_JobWIPBySMSStaff = new Relate.Controls.RelateCheckEdit();
            this.groupBox31 = new System.Windows.Forms.GroupBox();
            this.chk_JobWIPStaffMembersManager = new Relate.Controls.RelateCheckEdit();
            this.chk_JobWIPByEMailManager = new Relate.Controls.RelateCheckEdit();
            this.chk_JobWIPBySMSManager = new Relate.Controls.RelateCheckEdit();
            this.rbtnJobWIPJustOnceManager = new System.Windows.Forms.RadioButton();
            this.rbtnJobWIPDailyManager = new System.Windows.Forms.RadioButton();
            this.rbtnJobWIPWeeklyManager = new System.Windows.Forms.RadioButton();
            this.groupBox32 = new System.Windows.Forms.GroupBox();
            this.chk_JobWIPStaffMembersPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_JobWIPByEMailPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_JobWIPBySMSPartner = new Relate.Controls.RelateCheckEdit();
            this.rbtnJobWIPJustOncePartner = new System.Windows.Forms.RadioButton();
            this.rbtnJobWIPDailyPartner = new System.Windows.Forms.RadioButton();
            this.rbtnJobWIPWeeklyPartner = new System.Windows.Forms.RadioButton();
            this.labelControl30 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl31 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl32 = new DevExpress.XtraEditors.LabelControl();
            this.tbpQuotes = new System.Windows.Forms.TabPage();
            this.panel17 = new System.Windows.Forms.Panel();
            this.chk_Quotes = new Relate.Controls.RelateCheckEdit();
            this.groupBox21 = new System.Windows.Forms.GroupBox();
            this.groupBox22 = new System.Windows.Forms.GroupBox();
            this.chk_QuoteStaffMembers = new Relate.Controls.RelateCheckEdit();
            this.chk_QuotesByEMailStaff = new Relate.Controls.RelateCheckEdit();
            this.rbtnQuoteJustOnceStaff = new System.Windows.Forms.RadioButton();
            this.rbtnQuoteWeeklyStaff = new System.Windows.Forms.RadioButton();
            this.rbtnQuoteDailyStaff = new System.Windows.Forms.RadioButton();
            this.chk_QuotesBySMSStaff = new Relate.Controls.RelateCheckEdit();
            this.groupBox23 = new System.Windows.Forms.GroupBox();
            this.chk_QuoteStaffMembersManager = new Relate.Controls.RelateCheckEdit();
            this.chk_QuotesByEMailManager = new Relate.Controls.RelateCheckEdit();
            this.chk_QuotesBySMSManager = new Relate.Controls.RelateCheckEdit();
            this.rbtnQuoteJustOnceManager = new System.Windows.Forms.RadioButton();
            this.rbtnQuoteWeeklyManager = new System.Windows.Forms.RadioButton();
            this.rbtnQuoteDailyManager = new System.Windows.Forms.RadioButton();
            this.groupBox24 = new System.Windows.Forms.GroupBox();
            this.chk_QuoteStaffMembersPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_QuotesByEMailPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_QuotesBySMSPartner = new Relate.Controls.RelateCheckEdit();
            this.rbtnQuoteJustOncePartner = new System.Windows.Forms.RadioButton();
            this.rbtnQuoteWeeklyPartner = new System.Windows.Forms.RadioButton();
            this.rbtnQuoteDailyPartner = new System.Windows.Forms.RadioButton();
            this.labelControl22 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl23 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl24 = new DevExpress.XtraEditors.LabelControl();
            this.panel16 = new System.Windows.Forms.Panel();
            this.txtEmailSendToQuotes = new DevExpress.XtraEditors.TextEdit();
            this.labelControl21 = new DevExpress.XtraEditors.LabelControl();
            this.tbpCreditControl = new System.Windows.Forms.TabPage();
            this.panel19 = new System.Windows.Forms.Panel();
            this.txtEmailSendToCC = new DevExpress.XtraEditors.TextEdit();
            this.labelControl25 = new DevExpress.XtraEditors.LabelControl();
            this.panel20 = new System.Windows.Forms.Panel();
            this.chk_CreditControl = new Relate.Controls.RelateCheckEdit();
            this.groupBox25 = new System.Windows.Forms.GroupBox();
            this.groupBox26 = new System.Windows.Forms.GroupBox();
            this.chk_CCStaffMembers = new Relate.Controls.RelateCheckEdit();
            this.chk_CCByEMailStaff = new Relate.Controls.RelateCheckEdit();
            this.rbtnCCJustOnceStaff = new System.Windows.Forms.RadioButton();
            this.rbtnCCWeeklyStaff = new System.Windows.Forms.RadioButton();
            this.rbtnCCDailyStaff = new System.Windows.Forms.RadioButton();
            this.chk_CCBySMSStaff = new Relate.Controls.RelateCheckEdit();
            this.groupBox27 = new System.Windows.Forms.GroupBox();
            this.chk_CCStaffMembersManager = new Relate.Controls.RelateCheckEdit();
            this.chk_CCByEMailManager = new Relate.Controls.RelateCheckEdit();
            this.chk_CCBySMSManager = new Relate.Controls.RelateCheckEdit();
            this.rbtnCCJustOnceManager = new System.Windows.Forms.RadioButton();
            this.rbtnCCDailyManager = new System.Windows.Forms.RadioButton();
            this.rbtnCCWeeklyManager = new System.Windows.Forms.RadioButton();
            this.groupBox28 = new System.Windows.Forms.GroupBox();
            this.chk_CCStaffMembersPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_CCByEMailPartner = new Relate.Controls.RelateCheckEdit();
            this.chk_CCBySMSPartner = new Relate.Controls.RelateCheckEdit();
            this.rbtnCCJustOncePartner = new System.Windows.Forms.RadioButton();
            this.rbtnCCDailyPartner = new System.Windows.Forms.RadioButton();
            this.rbtnCCWeeklyPartner = new System.Windows.Forms.RadioButton();
            this.labelControl26 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl27 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl28 = new DevExpress.XtraEditors.LabelControl();
            this.btnSenderMailSettings = new Relate.Controls.RelateButton();
            this.btn_OK = new Relate.Controls.RelateButton();
            this.btn_Cancel = new Relate.Controls.RelateButton();
            this.pnlBody.SuspendLayout();
            this.tabAlertManager.SuspendLayout();
            this.tbpTimesheets.SuspendLayout();
            this.panel11.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToTimesheets.Properties)).BeginInit();
            this.panel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_Timesheet.Properties)).BeginInit();
            this.groupBox15.SuspendLayout();
            this.groupBox6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetStaffMember.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetByEMailStaff.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetBySMSStaff.Properties)).BeginInit();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetStaffMembersManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetByEMailManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetBySMSManager.Properties)).BeginInit();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetStaffMembersPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetByEMailPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetBySMSPartner.Properties)).BeginInit();
            this.tbpDiary.SuspendLayout();
            this.panel12.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToDiary.Properties)).BeginInit();
            this.panel7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_Diary.Properties)).BeginInit();
            this.groupBox16.SuspendLayout();
            this.groupBox9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryStaffMember.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryByEMailStaff.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryBySMSStaff.Properties)).BeginInit();
            this.groupBox8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryStaffMembersManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryByEMailManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryBySMSManager.Properties)).BeginInit();
            this.groupBox7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryStaffMembersPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryByEMailPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryBySMSPartner.Properties)).BeginInit();
            this.tbpDeadlines.SuspendLayout();
            this.panel13.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToDeadlines.Properties)).BeginInit();
            this.panel8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_Deadlines.Properties)).BeginInit();
            this.groupBox17.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesStaffMember.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesByEMailStaff.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesBySMSStaff.Properties)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlineStaffMembersManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesByEMailManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesBySMSManager.Properties)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesStaffMembersPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesByEMailPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesBySMSPartner.Properties)).BeginInit();
            this.tbpClientFeesBudget.SuspendLayout();
            this.panel14.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToClientFeesBudget.Properties)).BeginInit();
            this.panel9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFees.Properties)).BeginInit();
            this.groupBox18.SuspendLayout();
            this.groupBox12.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesStaffMember.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesByEMailStaff.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesBySMSStaff.Properties)).BeginInit();
            this.groupBox11.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesStaffMembersManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesByEMailManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesBySMSManager.Properties)).BeginInit();
            this.groupBox10.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesStaffMembersPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesByEMailPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesBySMSPartner.Properties)).BeginInit();
            this.tbpClientWIPBudget.SuspendLayout();
            this.panel15.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToClientWIPBudget.Properties)).BeginInit();
            this.panel10.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIP.Properties)).BeginInit();
            this.groupBox19.SuspendLayout();
            this.groupBox20.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPStaffMember.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPByEMailStaff.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPBySMSStaff.Properties)).BeginInit();
            this.groupBox14.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPStaffMembersManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPByEMailManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPBySMSManager.Properties)).BeginInit();
            this.groupBox13.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPStaffMembersPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPByEMailPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPBySMSPartner.Properties)).BeginInit();
            this.tbpJobFeesBuget.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToJobFeesBudget.Properties)).BeginInit();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFees.Properties)).BeginInit();
            this.groupBox33.SuspendLayout();
            this.groupBox34.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesStaffMember.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesByEMailStaff.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesBySMSStaff.Properties)).BeginInit();
            this.groupBox35.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesStaffMembersManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesByEMailManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesBySMSManager.Properties)).BeginInit();
            this.groupBox36.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesStaffMembersPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesByEMailPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesBySMSPartner.Properties)).BeginInit();
            this.tbpJobWIPBudget.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToJobWIPBudget.Properties)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIP.Properties)).BeginInit();
            this.groupBox29.SuspendLayout();
            this.groupBox30.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPStaffMember.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPByEMailStaff.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPBySMSStaff.Properties)).BeginInit();
            this.groupBox31.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPStaffMembersManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPByEMailManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPBySMSManager.Properties)).BeginInit();
            this.groupBox32.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPStaffMembersPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPByEMailPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPBySMSPartner.Properties)).BeginInit();
            this.tbpQuotes.SuspendLayout();
            this.panel17.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_Quotes.Properties)).BeginInit();
            this.groupBox21.SuspendLayout();
            this.groupBox22.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuoteStaffMembers.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesByEMailStaff.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesBySMSStaff.Properties)).BeginInit();
            this.groupBox23.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuoteStaffMembersManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesByEMailManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesBySMSManager.Properties)).BeginInit();
            this.groupBox24.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuoteStaffMembersPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesByEMailPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesBySMSPartner.Properties)).BeginInit();
            this.panel16.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToQuotes.Properties)).BeginInit();
            this.tbpCreditControl.SuspendLayout();
            this.panel19.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToCC.Properties)).BeginInit();
            this.panel20.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CreditControl.Properties)).BeginInit();
            this.groupBox25.SuspendLayout();
            this.groupBox26.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCStaffMembers.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCByEMailStaff.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCBySMSStaff.Properties)).BeginInit();
            this.groupBox27.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCStaffMembersManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCByEMailManager.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCBySMSManager.Properties)).BeginInit();
            this.groupBox28.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCStaffMembersPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCByEMailPartner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCBySMSPartner.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlBody
            // 
            this.pnlBody.Controls.Add(this.tabAlertManager);
            this.pnlBody.Controls.Add(this.btnSenderMailSettings);
            this.pnlBody.Controls.Add(this.btn_OK);
            this.pnlBody.Controls.Add(this.btn_Cancel);
            this.pnlBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBody.Location = new System.Drawing.Point(0, 0);
            this.pnlBody.Name = "pnlBody";
            this.pnlBody.Size = new System.Drawing.Size(690, 371);
            this.pnlBody.TabIndex = 0;
            // 
            // tabAlertManager
            // 
            this.tabAlertManager.Controls.Add(this.tbpTimesheets);
            this.tabAlertManager.Controls.Add(this.tbpDiary);
            this.tabAlertManager.Controls.Add(this.tbpDeadlines);
            this.tabAlertManager.Controls.Add(this.tbpClientFeesBudget);
            this.tabAlertManager.Controls.Add(this.tbpClientWIPBudget);
            this.tabAlertManager.Controls.Add(this.tbpJobFeesBuget);
            this.tabAlertManager.Controls.Add(this.tbpJobWIPBudget);
            this.tabAlertManager.Controls.Add(this.tbpQuotes);
            this.tabAlertManager.Controls.Add(this.tbpCreditControl);
            this.tabAlertManager.Location = new System.Drawing.Point(7, 20);
            this.tabAlertManager.Name = "tabAlertManager";
            this.tabAlertManager.SelectedIndex = 0;
            this.tabAlertManager.Size = new System.Drawing.Size(678, 312);
            this.tabAlertManager.TabIndex = 26;
            // 
            // tbpTimesheets
            // 
            this.tbpTimesheets.Controls.Add(this.panel11);
            this.tbpTimesheets.Controls.Add(this.panel6);
            this.tbpTimesheets.Controls.Add(this.groupBox15);
            this.tbpTimesheets.Location = new System.Drawing.Point(4, 22);
            this.tbpTimesheets.Name = "tbpTimesheets";
            this.tbpTimesheets.Padding = new System.Windows.Forms.Padding(3);
            this.tbpTimesheets.Size = new System.Drawing.Size(670, 286);
            this.tbpTimesheets.TabIndex = 0;
            this.tbpTimesheets.Text = "Timesheets";
            this.tbpTimesheets.UseVisualStyleBackColor = true;
            // 
            // panel11
            // 
            this.panel11.Controls.Add(this.txtEmailSendToTimesheets);
            this.panel11.Controls.Add(this.labelControl16);
            this.panel11.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel11.Location = new System.Drawing.Point(3, 251);
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(664, 32);
            this.panel11.TabIndex = 39;
            // 
            // txtEmailSendToTimesheets
            // 
            this.txtEmailSendToTimesheets.Location = new System.Drawing.Point(164, 6);
            this.txtEmailSendToTimesheets.Name = "txtEmailSendToTimesheets";
            this.txtEmailSendToTimesheets.Size = new System.Drawing.Size(425, 20);
            this.txtEmailSendToTimesheets.TabIndex = 36;
            // 
            // labelControl16
            // 
            this.labelControl16.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl16.Location = new System.Drawing.Point(3, 8);
            this.labelControl16.Name = "labelControl16";
            this.labelControl16.Size = new System.Drawing.Size(155, 13);
            this.labelControl16.TabIndex = 35;
            this.labelControl16.Text = "E-Mail will also be sent to : -";
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.chk_Timesheet);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel6.Location = new System.Drawing.Point(3, 3);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(664, 31);
            this.panel6.TabIndex = 38;
            // 
            // chk_Timesheet
            // 
            this.chk_Timesheet.Location = new System.Drawing.Point(3, 3);
            this.chk_Timesheet.Name = "chk_Timesheet";
            this.chk_Timesheet.Properties.AllowFocused = false;
            this.chk_Timesheet.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.chk_Timesheet.Properties.Appearance.Options.UseFont = true;
            this.chk_Timesheet.Properties.Caption = "Timesheets";
            this.chk_Timesheet.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_Timesheet.Size = new System.Drawing.Size(107, 19);
            this.chk_Timesheet.TabIndex = 37;
            this.chk_Timesheet.Tag = "Timesheets";
            // 
            // groupBox15
            // 
            this.groupBox15.Controls.Add(this.groupBox6);
            this.groupBox15.Controls.Add(this.groupBox5);
            this.groupBox15.Controls.Add(this.groupBox4);
            this.groupBox15.Controls.Add(this.labelControl3);
            this.groupBox15.Controls.Add(this.labelControl2);
            this.groupBox15.Controls.Add(this.labelControl1);
            this.groupBox15.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox15.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox15.Location = new System.Drawing.Point(3, 3);
            this.groupBox15.Name = "groupBox15";
            this.groupBox15.Size = new System.Drawing.Size(664, 280);
            this.groupBox15.TabIndex = 26;
            this.groupBox15.TabStop = false;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.chk_TimesheetStaffMember);
            this.groupBox6.Controls.Add(this.chk_TimesheetByEMailStaff);
            this.groupBox6.Controls.Add(this.chk_TimesheetBySMSStaff);
            this.groupBox6.Controls.Add(this.rbtnTimesheetJustOnceStaff);
            this.groupBox6.Controls.Add(this.rbtnTimesheetWeeklyStaff);
            this.groupBox6.Controls.Add(this.rbtnTimesheetDailyStaff);
            this.groupBox6.Location = new System.Drawing.Point(449, 34);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(140, 199);
            this.groupBox6.TabIndex = 48;
            this.groupBox6.TabStop = false;
            // 
            // chk_TimesheetStaffMember
            // 
            this.chk_TimesheetStaffMember.Location = new System.Drawing.Point(7, 14);
            this.chk_TimesheetStaffMember.Name = "chk_TimesheetStaffMember";
            this.chk_TimesheetStaffMember.Properties.AllowFocused = false;
            this.chk_TimesheetStaffMember.Properties.Caption = "Staff Member";
            this.chk_TimesheetStaffMember.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_TimesheetStaffMember.Size = new System.Drawing.Size(133, 19);
            this.chk_TimesheetStaffMember.TabIndex = 33;
            this.chk_TimesheetStaffMember.Tag = "Staff Member";
            // 
            // chk_TimesheetByEMailStaff
            // 
            this.chk_TimesheetByEMailStaff.Location = new System.Drawing.Point(7, 56);
            this.chk_TimesheetByEMailStaff.Name = "chk_TimesheetByEMailStaff";
            this.chk_TimesheetByEMailStaff.Properties.AllowFocused = false;
            this.chk_TimesheetByEMailStaff.Properties.Caption = "By E-Mail";
            this.chk_TimesheetByEMailStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_TimesheetByEMailStaff.Size = new System.Drawing.Size(92, 19);
            this.chk_TimesheetByEMailStaff.TabIndex = 28;
            this.chk_TimesheetByEMailStaff.Tag = "By E-Mail";
            // 
            // chk_TimesheetBySMSStaff
            // 
            this.chk_TimesheetBySMSStaff.Location = new System.Drawing.Point(7, 74);
            this.chk_TimesheetBySMSStaff.Name = "chk_TimesheetBySMSStaff";
            this.chk_TimesheetBySMSStaff.Properties.AllowFocused = false;
            this.chk_TimesheetBySMSStaff.Properties.Caption = "By SMS";
            this.chk_TimesheetBySMSStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_TimesheetBySMSStaff.Size = new System.Drawing.Size(110, 19);
            this.chk_TimesheetBySMSStaff.TabIndex = 31;
            this.chk_TimesheetBySMSStaff.Tag = "By SMS";
            // 
            // rbtnTimesheetJustOnceStaff
            // 
            this.rbtnTimesheetJustOnceStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnTimesheetJustOnceStaff.Location = new System.Drawing.Point(7, 125);
            this.rbtnTimesheetJustOnceStaff.Name = "rbtnTimesheetJustOnceStaff";
            this.rbtnTimesheetJustOnceStaff.Size = new System.Drawing.Size(91, 19);
            this.rbtnTimesheetJustOnceStaff.TabIndex = 26;
            this.rbtnTimesheetJustOnceStaff.Tag = "Just Once";
            this.rbtnTimesheetJustOnceStaff.Text = "Just Once";
            // 
            // rbtnTimesheetWeeklyStaff
            // 
            this.rbtnTimesheetWeeklyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnTimesheetWeeklyStaff.Location = new System.Drawing.Point(7, 164);
            this.rbtnTimesheetWeeklyStaff.Name = "rbtnTimesheetWeeklyStaff";
            this.rbtnTimesheetWeeklyStaff.Size = new System.Drawing.Size(65, 19);
            this.rbtnTimesheetWeeklyStaff.TabIndex = 32;
            this.rbtnTimesheetWeeklyStaff.Tag = "Weekly";
            this.rbtnTimesheetWeeklyStaff.Text = "Weekly";
            // 
            // rbtnTimesheetDailyStaff
            // 
            this.rbtnTimesheetDailyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnTimesheetDailyStaff.Location = new System.Drawing.Point(7, 144);
            this.rbtnTimesheetDailyStaff.Name = "rbtnTimesheetDailyStaff";
            this.rbtnTimesheetDailyStaff.Size = new System.Drawing.Size(48, 19);
            this.rbtnTimesheetDailyStaff.TabIndex = 30;
            this.rbtnTimesheetDailyStaff.Tag = "Daily";
            this.rbtnTimesheetDailyStaff.Text = "Daily";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.chk_TimesheetStaffMembersManager);
            this.groupBox5.Controls.Add(this.chk_TimesheetByEMailManager);
            this.groupBox5.Controls.Add(this.chk_TimesheetBySMSManager);
            this.groupBox5.Controls.Add(this.rbtnTimesheetWeeklyManager);
            this.groupBox5.Controls.Add(this.rbtnTimesheetJustOnceManager);
            this.groupBox5.Controls.Add(this.rbtnTimesheetDailyManager);
            this.groupBox5.Location = new System.Drawing.Point(295, 34);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(146, 199);
            this.groupBox5.TabIndex = 50;
            this.groupBox5.TabStop = false;
            // 
            // chk_TimesheetStaffMembersManager
            // 
            this.chk_TimesheetStaffMembersManager.Location = new System.Drawing.Point(7, 14);
            this.chk_TimesheetStaffMembersManager.Name = "chk_TimesheetStaffMembersManager";
            this.chk_TimesheetStaffMembersManager.Properties.AllowFocused = false;
            this.chk_TimesheetStaffMembersManager.Properties.Caption = "Staff Member\'s Manager";
            this.chk_TimesheetStaffMembersManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_TimesheetStaffMembersManager.Size = new System.Drawing.Size(145, 19);
            this.chk_TimesheetStaffMembersManager.TabIndex = 29;
            this.chk_TimesheetStaffMembersManager.Tag = "Staff Member\'s Manager";
            // 
            // chk_TimesheetByEMailManager
            // 
            this.chk_TimesheetByEMailManager.Location = new System.Drawing.Point(7, 56);
            this.chk_TimesheetByEMailManager.Name = "chk_TimesheetByEMailManager";
            this.chk_TimesheetByEMailManager.Properties.AllowFocused = false;
            this.chk_TimesheetByEMailManager.Properties.Caption = "By E-Mail";
            this.chk_TimesheetByEMailManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_TimesheetByEMailManager.Size = new System.Drawing.Size(92, 19);
            this.chk_TimesheetByEMailManager.TabIndex = 38;
            this.chk_TimesheetByEMailManager.Tag = "By E-Mail";
            // 
            // chk_TimesheetBySMSManager
            // 
            this.chk_TimesheetBySMSManager.Location = new System.Drawing.Point(7, 74);
            this.chk_TimesheetBySMSManager.Name = "chk_TimesheetBySMSManager";
            this.chk_TimesheetBySMSManager.Properties.AllowFocused = false;
            this.chk_TimesheetBySMSManager.Properties.Caption = "By SMS";
            this.chk_TimesheetBySMSManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_TimesheetBySMSManager.Size = new System.Drawing.Size(110, 19);
            this.chk_TimesheetBySMSManager.TabIndex = 39;
            this.chk_TimesheetBySMSManager.Tag = "By SMS";
            // 
            // rbtnTimesheetWeeklyManager
            // 
            this.rbtnTimesheetWeeklyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnTimesheetWeeklyManager.Location = new System.Drawing.Point(7, 164);
            this.rbtnTimesheetWeeklyManager.Name = "rbtnTimesheetWeeklyManager";
            this.rbtnTimesheetWeeklyManager.Size = new System.Drawing.Size(65, 19);
            this.rbtnTimesheetWeeklyManager.TabIndex = 44;
            this.rbtnTimesheetWeeklyManager.Tag = "Weekly";
            this.rbtnTimesheetWeeklyManager.Text = "Weekly";
            // 
            // rbtnTimesheetJustOnceManager
            // 
            this.rbtnTimesheetJustOnceManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnTimesheetJustOnceManager.Location = new System.Drawing.Point(7, 125);
            this.rbtnTimesheetJustOnceManager.Name = "rbtnTimesheetJustOnceManager";
            this.rbtnTimesheetJustOnceManager.Size = new System.Drawing.Size(91, 19);
            this.rbtnTimesheetJustOnceManager.TabIndex = 42;
            this.rbtnTimesheetJustOnceManager.Tag = "Just Once";
            this.rbtnTimesheetJustOnceManager.Text = "Just Once";
            // 
            // rbtnTimesheetDailyManager
            // 
            this.rbtnTimesheetDailyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnTimesheetDailyManager.Location = new System.Drawing.Point(7, 144);
            this.rbtnTimesheetDailyManager.Name = "rbtnTimesheetDailyManager";
            this.rbtnTimesheetDailyManager.Size = new System.Drawing.Size(48, 19);
            this.rbtnTimesheetDailyManager.TabIndex = 43;
            this.rbtnTimesheetDailyManager.Tag = "Daily";
            this.rbtnTimesheetDailyManager.Text = "Daily";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.chk_TimesheetStaffMembersPartner);
            this.groupBox4.Controls.Add(this.chk_TimesheetByEMailPartner);
            this.groupBox4.Controls.Add(this.rbtnTimesheetWeeklyPartner);
            this.groupBox4.Controls.Add(this.chk_TimesheetBySMSPartner);
            this.groupBox4.Controls.Add(this.rbtnTimesheetDailyPartner);
            this.groupBox4.Controls.Add(this.rbtnTimesheetJustOncePartner);
            this.groupBox4.Location = new System.Drawing.Point(147, 34);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(140, 199);
            this.groupBox4.TabIndex = 49;
            this.groupBox4.TabStop = false;
            // 
            // chk_TimesheetStaffMembersPartner
            // 
            this.chk_TimesheetStaffMembersPartner.Location = new System.Drawing.Point(7, 14);
            this.chk_TimesheetStaffMembersPartner.Name = "chk_TimesheetStaffMembersPartner";
            this.chk_TimesheetStaffMembersPartner.Properties.AllowFocused = false;
            this.chk_TimesheetStaffMembersPartner.Properties.Caption = "Staff Member\'s Partner";
            this.chk_TimesheetStaffMembersPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_TimesheetStaffMembersPartner.Size = new System.Drawing.Size(133, 19);
            this.chk_TimesheetStaffMembersPartner.TabIndex = 27;
            this.chk_TimesheetStaffMembersPartner.Tag = "Staff Member\'s Partner";
            // 
            // chk_TimesheetByEMailPartner
            // 
            this.chk_TimesheetByEMailPartner.Location = new System.Drawing.Point(7, 56);
            this.chk_TimesheetByEMailPartner.Name = "chk_TimesheetByEMailPartner";
            this.chk_TimesheetByEMailPartner.Properties.AllowFocused = false;
            this.chk_TimesheetByEMailPartner.Properties.Caption = "By E-Mail";
            this.chk_TimesheetByEMailPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_TimesheetByEMailPartner.Size = new System.Drawing.Size(92, 19);
            this.chk_TimesheetByEMailPartner.TabIndex = 40;
            this.chk_TimesheetByEMailPartner.Tag = "By E-Mail";
            // 
            // rbtnTimesheetWeeklyPartner
            // 
            this.rbtnTimesheetWeeklyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnTimesheetWeeklyPartner.Location = new System.Drawing.Point(7, 164);
            this.rbtnTimesheetWeeklyPartner.Name = "rbtnTimesheetWeeklyPartner";
            this.rbtnTimesheetWeeklyPartner.Size = new System.Drawing.Size(65, 19);
            this.rbtnTimesheetWeeklyPartner.TabIndex = 47;
            this.rbtnTimesheetWeeklyPartner.Tag = "Weekly";
            this.rbtnTimesheetWeeklyPartner.Text = "Weekly";
            // 
            // chk_TimesheetBySMSPartner
            // 
            this.chk_TimesheetBySMSPartner.Location = new System.Drawing.Point(7, 74);
            this.chk_TimesheetBySMSPartner.Name = "chk_TimesheetBySMSPartner";
            this.InitializeComponentPart2();
            this.InitializeComponentPart3();
            this.InitializeComponentPart4();
            this.InitializeComponentPart5();
        }

        #endregion
    }
}

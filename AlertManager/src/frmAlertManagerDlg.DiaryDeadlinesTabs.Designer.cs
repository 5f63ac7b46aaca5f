using System.Windows.Forms;

namespace AlertManager
{
    public partial class frmAlertManagerDlg : Form
    {
        #region Windows Form Designer generated code

        private void InitializeComponentPart2()
        {
            this.chk_TimesheetBySMSPartner.Properties.AllowFocused = false;
            this.chk_TimesheetBySMSPartner.Properties.Caption = "By SMS";
            this.chk_TimesheetBySMSPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_TimesheetBySMSPartner.Size = new System.Drawing.Size(110, 19);
            this.chk_TimesheetBySMSPartner.TabIndex = 41;
            this.chk_TimesheetBySMSPartner.Tag = "By SMS";
            // 
            // rbtnTimesheetDailyPartner
            // 
            this.rbtnTimesheetDailyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnTimesheetDailyPartner.Location = new System.Drawing.Point(7, 144);
            this.rbtnTimesheetDailyPartner.Name = "rbtnTimesheetDailyPartner";
            this.rbtnTimesheetDailyPartner.Size = new System.Drawing.Size(48, 19);
            this.rbtnTimesheetDailyPartner.TabIndex = 46;
            this.rbtnTimesheetDailyPartner.Tag = "Daily";
            this.rbtnTimesheetDailyPartner.Text = "Daily";
            // 
            // rbtnTimesheetJustOncePartner
            // 
            this.rbtnTimesheetJustOncePartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnTimesheetJustOncePartner.Location = new System.Drawing.Point(7, 125);
            this.rbtnTimesheetJustOncePartner.Name = "rbtnTimesheetJustOncePartner";
            this.rbtnTimesheetJustOncePartner.Size = new System.Drawing.Size(91, 19);
            this.rbtnTimesheetJustOncePartner.TabIndex = 45;
            this.rbtnTimesheetJustOncePartner.Tag = "Just Once";
            this.rbtnTimesheetJustOncePartner.Text = "Just Once";
            // 
            // labelControl3
            // 
            this.labelControl3.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl3.Location = new System.Drawing.Point(5, 160);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(129, 13);
            this.labelControl3.TabIndex = 36;
            this.labelControl3.Text = "What Alert Frequency?";
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl2.Location = new System.Drawing.Point(8, 92);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(126, 13);
            this.labelControl2.TabIndex = 35;
            this.labelControl2.Text = "How are they Alerted?";
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl1.Location = new System.Drawing.Point(8, 52);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(112, 13);
            this.labelControl1.TabIndex = 34;
            this.labelControl1.Text = "Who gets the Alert?";
            // 
            // tbpDiary
            // 
            this.tbpDiary.Controls.Add(this.panel12);
            this.tbpDiary.Controls.Add(this.panel7);
            this.tbpDiary.Controls.Add(this.groupBox16);
            this.tbpDiary.Location = new System.Drawing.Point(4, 22);
            this.tbpDiary.Name = "tbpDiary";
            this.tbpDiary.Padding = new System.Windows.Forms.Padding(3);
            this.tbpDiary.Size = new System.Drawing.Size(670, 286);
            this.tbpDiary.TabIndex = 1;
            this.tbpDiary.Text = "Diary";
            this.tbpDiary.UseVisualStyleBackColor = true;
            // 
            // panel12
            // 
            this.panel12.Controls.Add(this.txtEmailSendToDiary);
            this.panel12.Controls.Add(this.labelControl17);
            this.panel12.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel12.Location = new System.Drawing.Point(3, 251);
            this.panel12.Name = "panel12";
            this.panel12.Size = new System.Drawing.Size(664, 32);
            this.panel12.TabIndex = 40;
            // 
            // txtEmailSendToDiary
            // 
            this.txtEmailSendToDiary.Location = new System.Drawing.Point(164, 6);
            this.txtEmailSendToDiary.Name = "txtEmailSendToDiary";
            this.txtEmailSendToDiary.Size = new System.Drawing.Size(425, 20);
            this.txtEmailSendToDiary.TabIndex = 36;
            // 
            // labelControl17
            // 
            this.labelControl17.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl17.Location = new System.Drawing.Point(3, 8);
            this.labelControl17.Name = "labelControl17";
            this.labelControl17.Size = new System.Drawing.Size(155, 13);
            this.labelControl17.TabIndex = 35;
            this.labelControl17.Text = "E-Mail will also be sent to : -";
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.chk_Diary);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel7.Location = new System.Drawing.Point(3, 3);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(664, 31);
            this.panel7.TabIndex = 28;
            // 
            // chk_Diary
            // 
            this.chk_Diary.Location = new System.Drawing.Point(4, 3);
            this.chk_Diary.Name = "chk_Diary";
            this.chk_Diary.Properties.AllowFocused = false;
            this.chk_Diary.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.chk_Diary.Properties.Appearance.Options.UseFont = true;
            this.chk_Diary.Properties.Caption = "Diary";
            this.chk_Diary.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_Diary.Size = new System.Drawing.Size(85, 19);
            this.chk_Diary.TabIndex = 20;
            this.chk_Diary.Tag = "Diary";
            // 
            // groupBox16
            // 
            this.groupBox16.Controls.Add(this.groupBox9);
            this.groupBox16.Controls.Add(this.groupBox8);
            this.groupBox16.Controls.Add(this.groupBox7);
            this.groupBox16.Controls.Add(this.labelControl4);
            this.groupBox16.Controls.Add(this.labelControl5);
            this.groupBox16.Controls.Add(this.labelControl6);
            this.groupBox16.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox16.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox16.Location = new System.Drawing.Point(3, 3);
            this.groupBox16.Name = "groupBox16";
            this.groupBox16.Size = new System.Drawing.Size(664, 280);
            this.groupBox16.TabIndex = 27;
            this.groupBox16.TabStop = false;
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.chk_DiaryStaffMember);
            this.groupBox9.Controls.Add(this.chk_DiaryByEMailStaff);
            this.groupBox9.Controls.Add(this.rbtnDiaryJustOnceStaff);
            this.groupBox9.Controls.Add(this.rbtnDiaryWeeklyStaff);
            this.groupBox9.Controls.Add(this.rbtnDiaryDailyStaff);
            this.groupBox9.Controls.Add(this.chk_DiaryBySMSStaff);
            this.groupBox9.Location = new System.Drawing.Point(449, 34);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(140, 199);
            this.groupBox9.TabIndex = 55;
            this.groupBox9.TabStop = false;
            // 
            // chk_DiaryStaffMember
            // 
            this.chk_DiaryStaffMember.Location = new System.Drawing.Point(7, 14);
            this.chk_DiaryStaffMember.Name = "chk_DiaryStaffMember";
            this.chk_DiaryStaffMember.Properties.AllowFocused = false;
            this.chk_DiaryStaffMember.Properties.Caption = "Staff Member";
            this.chk_DiaryStaffMember.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DiaryStaffMember.Size = new System.Drawing.Size(145, 19);
            this.chk_DiaryStaffMember.TabIndex = 3;
            this.chk_DiaryStaffMember.Tag = "Staff Member";
            // 
            // chk_DiaryByEMailStaff
            // 
            this.chk_DiaryByEMailStaff.Location = new System.Drawing.Point(7, 56);
            this.chk_DiaryByEMailStaff.Name = "chk_DiaryByEMailStaff";
            this.chk_DiaryByEMailStaff.Properties.AllowFocused = false;
            this.chk_DiaryByEMailStaff.Properties.Caption = "By E-Mail";
            this.chk_DiaryByEMailStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DiaryByEMailStaff.Size = new System.Drawing.Size(92, 19);
            this.chk_DiaryByEMailStaff.TabIndex = 1;
            this.chk_DiaryByEMailStaff.Tag = "By E-Mail";
            // 
            // rbtnDiaryJustOnceStaff
            // 
            this.rbtnDiaryJustOnceStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDiaryJustOnceStaff.Location = new System.Drawing.Point(7, 125);
            this.rbtnDiaryJustOnceStaff.Name = "rbtnDiaryJustOnceStaff";
            this.rbtnDiaryJustOnceStaff.Size = new System.Drawing.Size(91, 19);
            this.rbtnDiaryJustOnceStaff.TabIndex = 1;
            this.rbtnDiaryJustOnceStaff.Tag = "Just Once";
            this.rbtnDiaryJustOnceStaff.Text = "Just Once";
            // 
            // rbtnDiaryWeeklyStaff
            // 
            this.rbtnDiaryWeeklyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDiaryWeeklyStaff.Location = new System.Drawing.Point(7, 164);
            this.rbtnDiaryWeeklyStaff.Name = "rbtnDiaryWeeklyStaff";
            this.rbtnDiaryWeeklyStaff.Size = new System.Drawing.Size(65, 19);
            this.rbtnDiaryWeeklyStaff.TabIndex = 3;
            this.rbtnDiaryWeeklyStaff.Tag = "Weekly";
            this.rbtnDiaryWeeklyStaff.Text = "Weekly";
            // 
            // rbtnDiaryDailyStaff
            // 
            this.rbtnDiaryDailyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDiaryDailyStaff.Location = new System.Drawing.Point(7, 144);
            this.rbtnDiaryDailyStaff.Name = "rbtnDiaryDailyStaff";
            this.rbtnDiaryDailyStaff.Size = new System.Drawing.Size(48, 19);
            this.rbtnDiaryDailyStaff.TabIndex = 2;
            this.rbtnDiaryDailyStaff.Tag = "Daily";
            this.rbtnDiaryDailyStaff.Text = "Daily";
            // 
            // chk_DiaryBySMSStaff
            // 
            this.chk_DiaryBySMSStaff.Location = new System.Drawing.Point(7, 74);
            this.chk_DiaryBySMSStaff.Name = "chk_DiaryBySMSStaff";
            this.chk_DiaryBySMSStaff.Properties.AllowFocused = false;
            this.chk_DiaryBySMSStaff.Properties.Caption = "By SMS";
            this.chk_DiaryBySMSStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DiaryBySMSStaff.Size = new System.Drawing.Size(110, 19);
            this.chk_DiaryBySMSStaff.TabIndex = 2;
            this.chk_DiaryBySMSStaff.Tag = "By SMS";
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.chk_DiaryStaffMembersManager);
            this.groupBox8.Controls.Add(this.chk_DiaryByEMailManager);
            this.groupBox8.Controls.Add(this.chk_DiaryBySMSManager);
            this.groupBox8.Controls.Add(this.rbtnDiaryJustOnceManager);
            this.groupBox8.Controls.Add(this.rbtnDiaryWeeklyManager);
            this.groupBox8.Controls.Add(this.rbtnDiaryDailyManager);
            this.groupBox8.Location = new System.Drawing.Point(295, 34);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(148, 199);
            this.groupBox8.TabIndex = 55;
            this.groupBox8.TabStop = false;
            // 
            // chk_DiaryStaffMembersManager
            // 
            this.chk_DiaryStaffMembersManager.Location = new System.Drawing.Point(7, 14);
            this.chk_DiaryStaffMembersManager.Name = "chk_DiaryStaffMembersManager";
            this.chk_DiaryStaffMembersManager.Properties.AllowFocused = false;
            this.chk_DiaryStaffMembersManager.Properties.Caption = "Staff Member\'s Manager";
            this.chk_DiaryStaffMembersManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DiaryStaffMembersManager.Size = new System.Drawing.Size(145, 19);
            this.chk_DiaryStaffMembersManager.TabIndex = 2;
            this.chk_DiaryStaffMembersManager.Tag = "Staff Member\'s Manager";
            // 
            // chk_DiaryByEMailManager
            // 
            this.chk_DiaryByEMailManager.Location = new System.Drawing.Point(7, 56);
            this.chk_DiaryByEMailManager.Name = "chk_DiaryByEMailManager";
            this.chk_DiaryByEMailManager.Properties.AllowFocused = false;
            this.chk_DiaryByEMailManager.Properties.Caption = "By E-Mail";
            this.chk_DiaryByEMailManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DiaryByEMailManager.Size = new System.Drawing.Size(92, 19);
            this.chk_DiaryByEMailManager.TabIndex = 38;
            this.chk_DiaryByEMailManager.Tag = "By E-Mail";
            // 
            // chk_DiaryBySMSManager
            // 
            this.chk_DiaryBySMSManager.Location = new System.Drawing.Point(7, 74);
            this.chk_DiaryBySMSManager.Name = "chk_DiaryBySMSManager";
            this.chk_DiaryBySMSManager.Properties.AllowFocused = false;
            this.chk_DiaryBySMSManager.Properties.Caption = "By SMS";
            this.chk_DiaryBySMSManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DiaryBySMSManager.Size = new System.Drawing.Size(110, 19);
            this.chk_DiaryBySMSManager.TabIndex = 39;
            this.chk_DiaryBySMSManager.Tag = "By SMS";
            // 
            // rbtnDiaryJustOnceManager
            // 
            this.rbtnDiaryJustOnceManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDiaryJustOnceManager.Location = new System.Drawing.Point(7, 125);
            this.rbtnDiaryJustOnceManager.Name = "rbtnDiaryJustOnceManager";
            this.rbtnDiaryJustOnceManager.Size = new System.Drawing.Size(91, 19);
            this.rbtnDiaryJustOnceManager.TabIndex = 49;
            this.rbtnDiaryJustOnceManager.Tag = "Just Once";
            this.rbtnDiaryJustOnceManager.Text = "Just Once";
            // 
            // rbtnDiaryWeeklyManager
            // 
            this.rbtnDiaryWeeklyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDiaryWeeklyManager.Location = new System.Drawing.Point(7, 164);
            this.rbtnDiaryWeeklyManager.Name = "rbtnDiaryWeeklyManager";
            this.rbtnDiaryWeeklyManager.Size = new System.Drawing.Size(65, 19);
            this.rbtnDiaryWeeklyManager.TabIndex = 51;
            this.rbtnDiaryWeeklyManager.Tag = "Weekly";
            this.rbtnDiaryWeeklyManager.Text = "Weekly";
            // 
            // rbtnDiaryDailyManager
            // 
            this.rbtnDiaryDailyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDiaryDailyManager.Location = new System.Drawing.Point(7, 144);
            this.rbtnDiaryDailyManager.Name = "rbtnDiaryDailyManager";
            this.rbtnDiaryDailyManager.Size = new System.Drawing.Size(48, 19);
            this.rbtnDiaryDailyManager.TabIndex = 50;
            this.rbtnDiaryDailyManager.Tag = "Daily";
            this.rbtnDiaryDailyManager.Text = "Daily";
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.chk_DiaryStaffMembersPartner);
            this.groupBox7.Controls.Add(this.chk_DiaryByEMailPartner);
            this.groupBox7.Controls.Add(this.chk_DiaryBySMSPartner);
            this.groupBox7.Controls.Add(this.rbtnDiaryJustOncePartner);
            this.groupBox7.Controls.Add(this.rbtnDiaryWeeklyPartner);
            this.groupBox7.Controls.Add(this.rbtnDiaryDailyPartner);
            this.groupBox7.Location = new System.Drawing.Point(147, 34);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(140, 199);
            this.groupBox7.TabIndex = 55;
            this.groupBox7.TabStop = false;
            // 
            // chk_DiaryStaffMembersPartner
            // 
            this.chk_DiaryStaffMembersPartner.Location = new System.Drawing.Point(7, 14);
            this.chk_DiaryStaffMembersPartner.Name = "chk_DiaryStaffMembersPartner";
            this.chk_DiaryStaffMembersPartner.Properties.AllowFocused = false;
            this.chk_DiaryStaffMembersPartner.Properties.Caption = "Staff Member\'s Partner";
            this.chk_DiaryStaffMembersPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DiaryStaffMembersPartner.Size = new System.Drawing.Size(145, 19);
            this.chk_DiaryStaffMembersPartner.TabIndex = 1;
            this.chk_DiaryStaffMembersPartner.Tag = "Staff Member\'s Partner";
            // 
            // chk_DiaryByEMailPartner
            // 
            this.chk_DiaryByEMailPartner.Location = new System.Drawing.Point(7, 56);
            this.chk_DiaryByEMailPartner.Name = "chk_DiaryByEMailPartner";
            this.chk_DiaryByEMailPartner.Properties.AllowFocused = false;
            this.chk_DiaryByEMailPartner.Properties.Caption = "By E-Mail";
            this.chk_DiaryByEMailPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DiaryByEMailPartner.Size = new System.Drawing.Size(92, 19);
            this.chk_DiaryByEMailPartner.TabIndex = 40;
            this.chk_DiaryByEMailPartner.Tag = "By E-Mail";
            // 
            // chk_DiaryBySMSPartner
            // 
            this.chk_DiaryBySMSPartner.Location = new System.Drawing.Point(7, 74);
            this.chk_DiaryBySMSPartner.Name = "chk_DiaryBySMSPartner";
            this.chk_DiaryBySMSPartner.Properties.AllowFocused = false;
            this.chk_DiaryBySMSPartner.Properties.Caption = "By SMS";
            this.chk_DiaryBySMSPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DiaryBySMSPartner.Size = new System.Drawing.Size(110, 19);
            this.chk_DiaryBySMSPartner.TabIndex = 41;
            this.chk_DiaryBySMSPartner.Tag = "By SMS";
            // 
            // rbtnDiaryJustOncePartner
            // 
            this.rbtnDiaryJustOncePartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDiaryJustOncePartner.Location = new System.Drawing.Point(7, 125);
            this.rbtnDiaryJustOncePartner.Name = "rbtnDiaryJustOncePartner";
            this.rbtnDiaryJustOncePartner.Size = new System.Drawing.Size(91, 19);
            this.rbtnDiaryJustOncePartner.TabIndex = 52;
            this.rbtnDiaryJustOncePartner.Tag = "Just Once";
            this.rbtnDiaryJustOncePartner.Text = "Just Once";
            // 
            // rbtnDiaryWeeklyPartner
            // 
            this.rbtnDiaryWeeklyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDiaryWeeklyPartner.Location = new System.Drawing.Point(7, 164);
            this.rbtnDiaryWeeklyPartner.Name = "rbtnDiaryWeeklyPartner";
            this.rbtnDiaryWeeklyPartner.Size = new System.Drawing.Size(65, 19);
            this.rbtnDiaryWeeklyPartner.TabIndex = 54;
            this.rbtnDiaryWeeklyPartner.Tag = "Weekly";
            this.rbtnDiaryWeeklyPartner.Text = "Weekly";
            // 
            // rbtnDiaryDailyPartner
            // 
            this.rbtnDiaryDailyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDiaryDailyPartner.Location = new System.Drawing.Point(7, 144);
            this.rbtnDiaryDailyPartner.Name = "rbtnDiaryDailyPartner";
            this.rbtnDiaryDailyPartner.Size = new System.Drawing.Size(48, 19);
            this.rbtnDiaryDailyPartner.TabIndex = 53;
            this.rbtnDiaryDailyPartner.Tag = "Daily";
            this.rbtnDiaryDailyPartner.Text = "Daily";
            // 
            // labelControl4
            // 
            this.labelControl4.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl4.Location = new System.Drawing.Point(5, 160);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(129, 13);
            this.labelControl4.TabIndex = 36;
            this.labelControl4.Text = "What Alert Frequency?";
            // 
            // labelControl5
            // 
            this.labelControl5.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl5.Location = new System.Drawing.Point(8, 92);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(126, 13);
            this.labelControl5.TabIndex = 35;
            this.labelControl5.Text = "How are they Alerted?";
            // 
            // labelControl6
            // 
            this.labelControl6.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl6.Location = new System.Drawing.Point(8, 52);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Size = new System.Drawing.Size(112, 13);
            this.labelControl6.TabIndex = 34;
            this.labelControl6.Text = "Who gets the Alert?";
            // 
            // tbpDeadlines
            // 
            this.tbpDeadlines.Controls.Add(this.panel13);
            this.tbpDeadlines.Controls.Add(this.panel8);
            this.tbpDeadlines.Controls.Add(this.groupBox17);
            this.tbpDeadlines.Location = new System.Drawing.Point(4, 22);
            this.tbpDeadlines.Name = "tbpDeadlines";
            this.tbpDeadlines.Padding = new System.Windows.Forms.Padding(3);
            this.tbpDeadlines.Size = new System.Drawing.Size(670, 286);
            this.tbpDeadlines.TabIndex = 2;
            this.tbpDeadlines.Text = "Deadlines";
            this.tbpDeadlines.UseVisualStyleBackColor = true;
            // 
            // panel13
            // 
            this.panel13.Controls.Add(this.txtEmailSendToDeadlines);
            this.panel13.Controls.Add(this.labelControl18);
            this.panel13.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel13.Location = new System.Drawing.Point(3, 251);
            this.panel13.Name = "panel13";
            this.panel13.Size = new System.Drawing.Size(664, 32);
            this.panel13.TabIndex = 40;
            // 
            // txtEmailSendToDeadlines
            // 
            this.txtEmailSendToDeadlines.Location = new System.Drawing.Point(164, 6);
            this.txtEmailSendToDeadlines.Name = "txtEmailSendToDeadlines";
            this.txtEmailSendToDeadlines.Size = new System.Drawing.Size(425, 20);
            this.txtEmailSendToDeadlines.TabIndex = 36;
            // 
            // labelControl18
            // 
            this.labelControl18.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl18.Location = new System.Drawing.Point(3, 8);
            this.labelControl18.Name = "labelControl18";
            this.labelControl18.Size = new System.Drawing.Size(155, 13);
            this.labelControl18.TabIndex = 35;
            this.labelControl18.Text = "E-Mail will also be sent to : -";
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.chk_Deadlines);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel8.Location = new System.Drawing.Point(3, 3);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(664, 35);
            this.panel8.TabIndex = 29;
            // 
            // chk_Deadlines
            // 
            this.chk_Deadlines.Location = new System.Drawing.Point(6, 3);
            this.chk_Deadlines.Name = "chk_Deadlines";
            this.chk_Deadlines.Properties.AllowFocused = false;
            this.chk_Deadlines.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.chk_Deadlines.Properties.Appearance.Options.UseFont = true;
            this.chk_Deadlines.Properties.Caption = "Deadlines ";
            this.chk_Deadlines.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_Deadlines.Size = new System.Drawing.Size(85, 19);
            this.chk_Deadlines.TabIndex = 24;
            this.chk_Deadlines.Tag = "Deadlines ";
            // 
            // groupBox17
            // 
            this.groupBox17.Controls.Add(this.groupBox3);
            this.groupBox17.Controls.Add(this.groupBox2);
            this.groupBox17.Controls.Add(this.groupBox1);
            this.groupBox17.Controls.Add(this.labelControl7);
            this.groupBox17.Controls.Add(this.labelControl8);
            this.groupBox17.Controls.Add(this.labelControl9);
            this.groupBox17.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox17.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox17.Location = new System.Drawing.Point(3, 3);
            this.groupBox17.Name = "groupBox17";
            this.groupBox17.Size = new System.Drawing.Size(664, 280);
            this.groupBox17.TabIndex = 28;
            this.groupBox17.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.chk_DeadlinesStaffMember);
            this.groupBox3.Controls.Add(this.chk_DeadlinesByEMailStaff);
            this.groupBox3.Controls.Add(this.rbtnDeadlinesWeeklyStaff);
            this.groupBox3.Controls.Add(this.rbtnDeadlinesJustOnceStaff);
            this.groupBox3.Controls.Add(this.chk_DeadlinesBySMSStaff);
            this.groupBox3.Controls.Add(this.rbtnDeadlinesDailyStaff);
            this.groupBox3.Location = new System.Drawing.Point(451, 34);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(140, 199);
            this.groupBox3.TabIndex = 55;
            this.groupBox3.TabStop = false;
            // 
            // chk_DeadlinesStaffMember
            // 
            this.chk_DeadlinesStaffMember.Location = new System.Drawing.Point(7, 14);
            this.chk_DeadlinesStaffMember.Name = "chk_DeadlinesStaffMember";
            this.chk_DeadlinesStaffMember.Properties.AllowFocused = false;
            this.chk_DeadlinesStaffMember.Properties.Caption = "Staff Member";
            this.chk_DeadlinesStaffMember.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DeadlinesStaffMember.Size = new System.Drawing.Size(151, 19);
            this.chk_DeadlinesStaffMember.TabIndex = 3;
            this.chk_DeadlinesStaffMember.Tag = "Staff Member";
            // 
            // chk_DeadlinesByEMailStaff
            // 
            this.chk_DeadlinesByEMailStaff.Location = new System.Drawing.Point(7, 56);
            this.chk_DeadlinesByEMailStaff.Name = "chk_DeadlinesByEMailStaff";
            this.chk_DeadlinesByEMailStaff.Properties.AllowFocused = false;
            this.chk_DeadlinesByEMailStaff.Properties.Caption = "By E-Mail";
            this.chk_DeadlinesByEMailStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DeadlinesByEMailStaff.Size = new System.Drawing.Size(92, 19);
            this.chk_DeadlinesByEMailStaff.TabIndex = 1;
            this.chk_DeadlinesByEMailStaff.Tag = "By E-Mail";
            // 
            // rbtnDeadlinesWeeklyStaff
            // 
            this.rbtnDeadlinesWeeklyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDeadlinesWeeklyStaff.Location = new System.Drawing.Point(7, 164);
            this.rbtnDeadlinesWeeklyStaff.Name = "rbtnDeadlinesWeeklyStaff";
            this.rbtnDeadlinesWeeklyStaff.Size = new System.Drawing.Size(65, 19);
            this.rbtnDeadlinesWeeklyStaff.TabIndex = 3;
            this.rbtnDeadlinesWeeklyStaff.Tag = "Weekly";
            this.rbtnDeadlinesWeeklyStaff.Text = "Weekly";
            // 
            // rbtnDeadlinesJustOnceStaff
            // 
            this.rbtnDeadlinesJustOnceStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDeadlinesJustOnceStaff.Location = new System.Drawing.Point(7, 125);
            this.rbtnDeadlinesJustOnceStaff.Name = "rbtnDeadlinesJustOnceStaff";
            this.rbtnDeadlinesJustOnceStaff.Size = new System.Drawing.Size(91, 19);
            this.rbtnDeadlinesJustOnceStaff.TabIndex = 1;
            this.rbtnDeadlinesJustOnceStaff.Tag = "Just Once";
            this.rbtnDeadlinesJustOnceStaff.Text = "Just Once";
            // 
            // chk_DeadlinesBySMSStaff
            // 
            this.chk_DeadlinesBySMSStaff.Location = new System.Drawing.Point(7, 74);
            this.chk_DeadlinesBySMSStaff.Name = "chk_DeadlinesBySMSStaff";
            this.chk_DeadlinesBySMSStaff.Properties.AllowFocused = false;
            this.chk_DeadlinesBySMSStaff.Properties.Caption = "By SMS";
            this.chk_DeadlinesBySMSStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DeadlinesBySMSStaff.Size = new System.Drawing.Size(110, 19);
            this.chk_DeadlinesBySMSStaff.TabIndex = 2;
            this.chk_DeadlinesBySMSStaff.Tag = "By SMS";
            // 
            // rbtnDeadlinesDailyStaff
            // 
            this.rbtnDeadlinesDailyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDeadlinesDailyStaff.Location = new System.Drawing.Point(7, 144);
            this.rbtnDeadlinesDailyStaff.Name = "rbtnDeadlinesDailyStaff";
            this.rbtnDeadlinesDailyStaff.Size = new System.Drawing.Size(48, 19);
            this.rbtnDeadlinesDailyStaff.TabIndex = 2;
            this.rbtnDeadlinesDailyStaff.Tag = "Daily";
            this.rbtnDeadlinesDailyStaff.Text = "Daily";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chk_DeadlineStaffMembersManager);
            this.groupBox2.Controls.Add(this.chk_DeadlinesByEMailManager);
            this.groupBox2.Controls.Add(this.chk_DeadlinesBySMSManager);
            this.groupBox2.Controls.Add(this.rbtnDeadlinesJustOnceManager);
            this.groupBox2.Controls.Add(this.rbtnDeadlinesDailyManager);
            this.groupBox2.Controls.Add(this.rbtnDeadlinesWeeklyManager);
            this.groupBox2.Location = new System.Drawing.Point(295, 34);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(150, 198);
            this.groupBox2.TabIndex = 56;
            this.groupBox2.TabStop = false;
            // 
            // chk_DeadlineStaffMembersManager
            // 
            this.chk_DeadlineStaffMembersManager.Location = new System.Drawing.Point(7, 14);
            this.chk_DeadlineStaffMembersManager.Name = "chk_DeadlineStaffMembersManager";
            this.chk_DeadlineStaffMembersManager.Properties.AllowFocused = false;
            this.chk_DeadlineStaffMembersManager.Properties.Caption = "Staff Member\'s Manager";
            this.chk_DeadlineStaffMembersManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DeadlineStaffMembersManager.Size = new System.Drawing.Size(151, 19);
            this.chk_DeadlineStaffMembersManager.TabIndex = 2;
            this.chk_DeadlineStaffMembersManager.Tag = "Staff Member\'s Manager";
            // 
            // chk_DeadlinesByEMailManager
            // 
            this.chk_DeadlinesByEMailManager.Location = new System.Drawing.Point(7, 56);
            this.chk_DeadlinesByEMailManager.Name = "chk_DeadlinesByEMailManager";
            this.chk_DeadlinesByEMailManager.Properties.AllowFocused = false;
            this.chk_DeadlinesByEMailManager.Properties.Caption = "By E-Mail";
            this.chk_DeadlinesByEMailManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DeadlinesByEMailManager.Size = new System.Drawing.Size(92, 19);
            this.chk_DeadlinesByEMailManager.TabIndex = 38;
            this.chk_DeadlinesByEMailManager.Tag = "By E-Mail";
            // 
            // chk_DeadlinesBySMSManager
            // 
            this.chk_DeadlinesBySMSManager.Location = new System.Drawing.Point(7, 74);
            this.chk_DeadlinesBySMSManager.Name = "chk_DeadlinesBySMSManager";
            this.chk_DeadlinesBySMSManager.Properties.AllowFocused = false;
            this.chk_DeadlinesBySMSManager.Properties.Caption = "By SMS";
            this.chk_DeadlinesBySMSManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DeadlinesBySMSManager.Size = new System.Drawing.Size(110, 19);
            this.chk_DeadlinesBySMSManager.TabIndex = 39;
            this.chk_DeadlinesBySMSManager.Tag = "By SMS";
            // 
            // rbtnDeadlinesJustOnceManager
            // 
            this.rbtnDeadlinesJustOnceManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDeadlinesJustOnceManager.Location = new System.Drawing.Point(7, 125);
            this.rbtnDeadlinesJustOnceManager.Name = "rbtnDeadlinesJustOnceManager";
            this.rbtnDeadlinesJustOnceManager.Size = new System.Drawing.Size(91, 19);
            this.rbtnDeadlinesJustOnceManager.TabIndex = 49;
            this.rbtnDeadlinesJustOnceManager.Tag = "Just Once";
            this.rbtnDeadlinesJustOnceManager.Text = "Just Once";
            // 
            // rbtnDeadlinesDailyManager
            // 
            this.rbtnDeadlinesDailyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDeadlinesDailyManager.Location = new System.Drawing.Point(7, 144);
            this.rbtnDeadlinesDailyManager.Name = "rbtnDeadlinesDailyManager";
            this.rbtnDeadlinesDailyManager.Size = new System.Drawing.Size(48, 19);
            this.rbtnDeadlinesDailyManager.TabIndex = 50;
            this.rbtnDeadlinesDailyManager.Tag = "Daily";
            this.rbtnDeadlinesDailyManager.Text = "Daily";
            // 
            // rbtnDeadlinesWeeklyManager
            // 
            this.rbtnDeadlinesWeeklyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDeadlinesWeeklyManager.Location = new System.Drawing.Point(7, 164);
            this.rbtnDeadlinesWeeklyManager.Name = "rbtnDeadlinesWeeklyManager";
            this.rbtnDeadlinesWeeklyManager.Size = new System.Drawing.Size(65, 19);
            this.rbtnDeadlinesWeeklyManager.TabIndex = 51;
            this.rbtnDeadlinesWeeklyManager.Tag = "Weekly";
            this.rbtnDeadlinesWeeklyManager.Text = "Weekly";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chk_DeadlinesStaffMembersPartner);
            this.groupBox1.Controls.Add(this.chk_DeadlinesByEMailPartner);
            this.groupBox1.Controls.Add(this.chk_DeadlinesBySMSPartner);
            this.groupBox1.Controls.Add(this.rbtnDeadlinesJustOncePartner);
            this.groupBox1.Controls.Add(this.rbtnDeadlinesDailyPartner);
            this.groupBox1.Controls.Add(this.rbtnDeadlinesWeeklyPartner);
            this.groupBox1.Location = new System.Drawing.Point(147, 34);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(140, 199);
            this.groupBox1.TabIndex = 55;
            this.groupBox1.TabStop = false;
            // 
            // chk_DeadlinesStaffMembersPartner
            // 
            this.chk_DeadlinesStaffMembersPartner.Location = new System.Drawing.Point(7, 14);
            this.chk_DeadlinesStaffMembersPartner.Name = "chk_DeadlinesStaffMembersPartner";
            this.chk_DeadlinesStaffMembersPartner.Properties.AllowFocused = false;
            this.chk_DeadlinesStaffMembersPartner.Properties.Caption = "Staff Member\'s Partner";
            this.chk_DeadlinesStaffMembersPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DeadlinesStaffMembersPartner.Size = new System.Drawing.Size(142, 19);
            this.chk_DeadlinesStaffMembersPartner.TabIndex = 1;
            this.chk_DeadlinesStaffMembersPartner.Tag = "Staff Member\'s Partner";
            // 
            // chk_DeadlinesByEMailPartner
            // 
            this.chk_DeadlinesByEMailPartner.Location = new System.Drawing.Point(7, 56);
            this.chk_DeadlinesByEMailPartner.Name = "chk_DeadlinesByEMailPartner";
            this.chk_DeadlinesByEMailPartner.Properties.AllowFocused = false;
            this.chk_DeadlinesByEMailPartner.Properties.Caption = "By E-Mail";
            this.chk_DeadlinesByEMailPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DeadlinesByEMailPartner.Size = new System.Drawing.Size(92, 19);
            this.chk_DeadlinesByEMailPartner.TabIndex = 40;
            this.chk_DeadlinesByEMailPartner.Tag = "By E-Mail";
            // 
            // chk_DeadlinesBySMSPartner
            // 
            this.chk_DeadlinesBySMSPartner.Location = new System.Drawing.Point(7, 74);
            this.chk_DeadlinesBySMSPartner.Name = "chk_DeadlinesBySMSPartner";
            this.chk_DeadlinesBySMSPartner.Properties.AllowFocused = false;
            this.chk_DeadlinesBySMSPartner.Properties.Caption = "By SMS";
            this.chk_DeadlinesBySMSPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_DeadlinesBySMSPartner.Size = new System.Drawing.Size(110, 19);
            this.chk_DeadlinesBySMSPartner.TabIndex = 41;
            this.chk_DeadlinesBySMSPartner.Tag = "By SMS";
            // 
            // rbtnDeadlinesJustOncePartner
            // 
            this.rbtnDeadlinesJustOncePartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDeadlinesJustOncePartner.Location = new System.Drawing.Point(7, 125);
            this.rbtnDeadlinesJustOncePartner.Name = "rbtnDeadlinesJustOncePartner";
            this.rbtnDeadlinesJustOncePartner.Size = new System.Drawing.Size(91, 19);
            this.rbtnDeadlinesJustOncePartner.TabIndex = 52;
            this.rbtnDeadlinesJustOncePartner.Tag = "Just Once";
            this.rbtnDeadlinesJustOncePartner.Text = "Just Once";
            // 
            // rbtnDeadlinesDailyPartner
            // 
            this.rbtnDeadlinesDailyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDeadlinesDailyPartner.Location = new System.Drawing.Point(7, 144);
            this.rbtnDeadlinesDailyPartner.Name = "rbtnDeadlinesDailyPartner";
            this.rbtnDeadlinesDailyPartner.Size = new System.Drawing.Size(48, 19);
            this.rbtnDeadlinesDailyPartner.TabIndex = 53;
            this.rbtnDeadlinesDailyPartner.Tag = "Daily";
            this.rbtnDeadlinesDailyPartner.Text = "Daily";
            // 
            // rbtnDeadlinesWeeklyPartner
            // 
            this.rbtnDeadlinesWeeklyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnDeadlinesWeeklyPartner.Location = new System.Drawing.Point(7, 164);
            this.rbtnDeadlinesWeeklyPartner.Name = "rbtnDeadlinesWeeklyPartner";
            this.rbtnDeadlinesWeeklyPartner.Size = new System.Drawing.Size(65, 19);
            this.rbtnDeadlinesWeeklyPartner.TabIndex = 54;
            this.rbtnDeadlinesWeeklyPartner.Tag = "Weekly";
            this.rbtnDeadlinesWeeklyPartner.Text = "Weekly";
            // 
            // labelControl7
            // 
            this.labelControl7.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl7.Location = new System.Drawing.Point(5, 160);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(129, 13);
            this.labelControl7.TabIndex = 36;
            this.labelControl7.Text = "What Alert Frequency?";
            // 
            // labelControl8
            // 
            this.labelControl8.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl8.Location = new System.Drawing.Point(8, 92);
            this.labelControl8.Name = "labelControl8";
            this.labelControl8.Size = new System.Drawing.Size(126, 13);
            this.labelControl8.TabIndex = 35;
            this.labelControl8.Text = "How are they Alerted?";
            // 
            // labelControl9
            // 
            this.labelControl9.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl9.Location = new System.Drawing.Point(8, 52);
            this.labelControl9.Name = "labelControl9";
            this.labelControl9.Size = new System.Drawing.Size(112, 13);
            this.labelControl9.TabIndex = 34;
            this.labelControl9.Text = "Who gets the Alert?";
            // 
            // tbpClientFeesBudget
            // 
            this.tbpClientFeesBudget.Controls.Add(this.panel14);
            this.tbpClientFeesBudget.Controls.Add(this.panel9);
            this.tbpClientFeesBudget.Controls.Add(this.groupBox18);
            this.tbpClientFeesBudget.Location = new System.Drawing.Point(4, 22);
            this.tbpClientFeesBudget.Name = "tbpClientFeesBudget";
            this.tbpClientFeesBudget.Padding = new System.Windows.Forms.Padding(3);
            this.tbpClientFeesBudget.Size = new System.Drawing.Size(670, 286);
            this.tbpClientFeesBudget.TabIndex = 3;
            this.tbpClientFeesBudget.Text = "Client Fees Budget";
            this.tbpClientFeesBudget.UseVisualStyleBackColor = true;
            // 
            // panel14
            // 
            this.panel14.Controls.Add(this.txtEmailSendToClientFeesBudget);
            this.panel14.Controls.Add(this.labelControl19);
            this.panel14.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel14.Location = new System.Drawing.Point(3, 251);
            this.panel14.Name = "panel14";
            this.panel14.Size = new System.Drawing.Size(664, 32);
            this.panel14.TabIndex = 40;
            // 
            // txtEmailSendToClientFeesBudget
            // 
            this.txtEmailSendToClientFeesBudget.Location = new System.Drawing.Point(164, 6);
            this.txtEmailSendToClientFeesBudget.Name = "txtEmailSendToClientFeesBudget";
            this.txtEmailSendToClientFeesBudget.Size = new System.Drawing.Size(425, 20);
            this.txtEmailSendToClientFeesBudget.TabIndex = 36;
            // 
            // labelControl19
            // 
            this.labelControl19.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl19.Location = new System.Drawing.Point(3, 8);
            this.labelControl19.Name = "labelControl19";
            this.labelControl19.Size = new System.Drawing.Size(155, 13);
            this.labelControl19.TabIndex = 35;
            this.labelControl19.Text = "E-Mail will also be sent to : -";
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.chk_ClientFees);
            this.panel9.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel9.Location = new System.Drawing.Point(3, 3);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(664, 31);
            this.panel9.TabIndex = 30;
            // 
            // chk_ClientFees
            // 
            this.chk_ClientFees.Location = new System.Drawing.Point(3, 3);
            this.chk_ClientFees.Name = "chk_ClientFees";
            this.chk_ClientFees.Properties.AllowFocused = false;
            this.chk_ClientFees.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.chk_ClientFees.Properties.Appearance.Options.UseFont = true;
            this.chk_ClientFees.Properties.Caption = "Client Fees Budget";
            this.chk_ClientFees.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientFees.Size = new System.Drawing.Size(141, 19);
            this.chk_ClientFees.TabIndex = 19;
            this.chk_ClientFees.Tag = "Client Fees Budget";
            // 
            // groupBox18
            // 
            this.groupBox18.Controls.Add(this.groupBox12);
            this.groupBox18.Controls.Add(this.groupBox11);
            this.groupBox18.Controls.Add(this.groupBox10);
            this.groupBox18.Controls.Add(this.labelControl10);
            this.groupBox18.Controls.Add(this.labelControl11);
            this.groupBox18.Controls.Add(this.labelControl12);
            this.groupBox18.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox18.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox18.Location = new System.Drawing.Point(3, 3);
            this.groupBox18.Name = "groupBox18";
            this.groupBox18.Size = new System.Drawing.Size(664, 280);
            this.groupBox18.TabIndex = 29;
            this.groupBox18.TabStop = false;
            // 
            // groupBox12
            // 
            this.groupBox12.Controls.Add(this.chk_ClientFeesStaffMember);
            this.groupBox12.Controls.Add(this.chk_ClientFeesByEMailStaff);
            this.groupBox12.Controls.Add(this.rbtnClientFeesWeeklyStaff);
            this.groupBox12.Controls.Add(this.rbtnClientFeesJustOnceStaff);
            this.groupBox12.Controls.Add(this.chk_ClientFeesBySMSStaff);
            this.groupBox12.Controls.Add(this.rbtnClientFeesDailyStaff);
            this.groupBox12.Location = new System.Drawing.Point(449, 34);
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.Size = new System.Drawing.Size(140, 199);
            this.groupBox12.TabIndex = 55;
            this.groupBox12.TabStop = false;
            this.groupBox12.Visible = false;
            // 
            // chk_ClientFeesStaffMember
            // 
            this.chk_ClientFeesStaffMember.Location = new System.Drawing.Point(7, 14);
            this.chk_ClientFeesStaffMember.Name = "chk_ClientFeesStaffMember";
            this.chk_ClientFeesStaffMember.Properties.AllowFocused = false;
            this.chk_ClientFeesStaffMember.Properties.Caption = "Staff Member";
            this.chk_ClientFeesStaffMember.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientFeesStaffMember.Size = new System.Drawing.Size(141, 19);
            this.chk_ClientFeesStaffMember.TabIndex = 3;
            this.chk_ClientFeesStaffMember.Tag = "Staff Member";
            this.chk_ClientFeesStaffMember.Visible = false;
            // 
            // chk_ClientFeesByEMailStaff
            // 
            this.chk_ClientFeesByEMailStaff.Location = new System.Drawing.Point(7, 56);
            this.chk_ClientFeesByEMailStaff.Name = "chk_ClientFeesByEMailStaff";
            this.chk_ClientFeesByEMailStaff.Properties.AllowFocused = false;
            this.chk_ClientFeesByEMailStaff.Properties.Caption = "By E-Mail";
            this.chk_ClientFeesByEMailStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientFeesByEMailStaff.Size = new System.Drawing.Size(92, 19);
            this.chk_ClientFeesByEMailStaff.TabIndex = 1;
            this.chk_ClientFeesByEMailStaff.Tag = "By E-Mail";
            // 
            // rbtnClientFeesWeeklyStaff
            // 
            this.rbtnClientFeesWeeklyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientFeesWeeklyStaff.Location = new System.Drawing.Point(7, 164);
            this.rbtnClientFeesWeeklyStaff.Name = "rbtnClientFeesWeeklyStaff";
        }

        #endregion
    }
}

/*
 * Sets the layout, captions and tags of the alert recipient, delivery and frequency controls on
 * the fee and WIP budget tabs.
 */
using System.Windows.Forms;


namespace AlertManager
{
    public partial class frmAlertManagerDlg : Form
    {
        private void InitializeComponentPart3()
        {
            // 
            // rbtnClientFeesWeeklyStaff
            // 
            this.rbtnClientFeesWeeklyStaff.Size = new System.Drawing.Size(65, 19);
            this.rbtnClientFeesWeeklyStaff.TabIndex = 3;
            this.rbtnClientFeesWeeklyStaff.Tag = "Weekly";
            this.rbtnClientFeesWeeklyStaff.Text = "Weekly";
            // 
            // rbtnClientFeesJustOnceStaff
            // 
            this.rbtnClientFeesJustOnceStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientFeesJustOnceStaff.Location = new System.Drawing.Point(7, 125);
            this.rbtnClientFeesJustOnceStaff.Name = "rbtnClientFeesJustOnceStaff";
            this.rbtnClientFeesJustOnceStaff.Size = new System.Drawing.Size(91, 19);
            this.rbtnClientFeesJustOnceStaff.TabIndex = 1;
            this.rbtnClientFeesJustOnceStaff.Tag = "Just Once";
            this.rbtnClientFeesJustOnceStaff.Text = "Just Once";
            // 
            // chk_ClientFeesBySMSStaff
            // 
            this.chk_ClientFeesBySMSStaff.Location = new System.Drawing.Point(7, 74);
            this.chk_ClientFeesBySMSStaff.Name = "chk_ClientFeesBySMSStaff";
            this.chk_ClientFeesBySMSStaff.Properties.AllowFocused = false;
            this.chk_ClientFeesBySMSStaff.Properties.Caption = "By SMS";
            this.chk_ClientFeesBySMSStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientFeesBySMSStaff.Size = new System.Drawing.Size(110, 19);
            this.chk_ClientFeesBySMSStaff.TabIndex = 2;
            this.chk_ClientFeesBySMSStaff.Tag = "By SMS";
            // 
            // rbtnClientFeesDailyStaff
            // 
            this.rbtnClientFeesDailyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientFeesDailyStaff.Location = new System.Drawing.Point(7, 144);
            this.rbtnClientFeesDailyStaff.Name = "rbtnClientFeesDailyStaff";
            this.rbtnClientFeesDailyStaff.Size = new System.Drawing.Size(48, 19);
            this.rbtnClientFeesDailyStaff.TabIndex = 2;
            this.rbtnClientFeesDailyStaff.Tag = "Daily";
            this.rbtnClientFeesDailyStaff.Text = "Daily";
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.chk_ClientFeesStaffMembersManager);
            this.groupBox11.Controls.Add(this.chk_ClientFeesByEMailManager);
            this.groupBox11.Controls.Add(this.chk_ClientFeesBySMSManager);
            this.groupBox11.Controls.Add(this.rbtnClientFeesJustOnceManager);
            this.groupBox11.Controls.Add(this.rbtnClientFeesDailyManager);
            this.groupBox11.Controls.Add(this.rbtnClientFeesWeeklyManager);
            this.groupBox11.Location = new System.Drawing.Point(295, 34);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(140, 199);
            this.groupBox11.TabIndex = 56;
            this.groupBox11.TabStop = false;
            // 
            // chk_ClientFeesStaffMembersManager
            // 
            this.chk_ClientFeesStaffMembersManager.Location = new System.Drawing.Point(7, 14);
            this.chk_ClientFeesStaffMembersManager.Name = "chk_ClientFeesStaffMembersManager";
            this.chk_ClientFeesStaffMembersManager.Properties.AllowFocused = false;
            this.chk_ClientFeesStaffMembersManager.Properties.Caption = "Client\'s Manager";
            this.chk_ClientFeesStaffMembersManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientFeesStaffMembersManager.Size = new System.Drawing.Size(144, 19);
            this.chk_ClientFeesStaffMembersManager.TabIndex = 2;
            this.chk_ClientFeesStaffMembersManager.Tag = "Client\'s Manager";
            // 
            // chk_ClientFeesByEMailManager
            // 
            this.chk_ClientFeesByEMailManager.Location = new System.Drawing.Point(7, 56);
            this.chk_ClientFeesByEMailManager.Name = "chk_ClientFeesByEMailManager";
            this.chk_ClientFeesByEMailManager.Properties.AllowFocused = false;
            this.chk_ClientFeesByEMailManager.Properties.Caption = "By E-Mail";
            this.chk_ClientFeesByEMailManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientFeesByEMailManager.Size = new System.Drawing.Size(92, 19);
            this.chk_ClientFeesByEMailManager.TabIndex = 38;
            this.chk_ClientFeesByEMailManager.Tag = "By E-Mail";
            // 
            // chk_ClientFeesBySMSManager
            // 
            this.chk_ClientFeesBySMSManager.Location = new System.Drawing.Point(7, 74);
            this.chk_ClientFeesBySMSManager.Name = "chk_ClientFeesBySMSManager";
            this.chk_ClientFeesBySMSManager.Properties.AllowFocused = false;
            this.chk_ClientFeesBySMSManager.Properties.Caption = "By SMS";
            this.chk_ClientFeesBySMSManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientFeesBySMSManager.Size = new System.Drawing.Size(110, 19);
            this.chk_ClientFeesBySMSManager.TabIndex = 39;
            this.chk_ClientFeesBySMSManager.Tag = "By SMS";
            // 
            // rbtnClientFeesJustOnceManager
            // 
            this.rbtnClientFeesJustOnceManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientFeesJustOnceManager.Location = new System.Drawing.Point(7, 125);
            this.rbtnClientFeesJustOnceManager.Name = "rbtnClientFeesJustOnceManager";
            this.rbtnClientFeesJustOnceManager.Size = new System.Drawing.Size(91, 19);
            this.rbtnClientFeesJustOnceManager.TabIndex = 49;
            this.rbtnClientFeesJustOnceManager.Tag = "Just Once";
            this.rbtnClientFeesJustOnceManager.Text = "Just Once";
            // 
            // rbtnClientFeesDailyManager
            // 
            this.rbtnClientFeesDailyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientFeesDailyManager.Location = new System.Drawing.Point(7, 144);
            this.rbtnClientFeesDailyManager.Name = "rbtnClientFeesDailyManager";
            this.rbtnClientFeesDailyManager.Size = new System.Drawing.Size(48, 19);
            this.rbtnClientFeesDailyManager.TabIndex = 50;
            this.rbtnClientFeesDailyManager.Tag = "Daily";
            this.rbtnClientFeesDailyManager.Text = "Daily";
            // 
            // rbtnClientFeesWeeklyManager
            // 
            this.rbtnClientFeesWeeklyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientFeesWeeklyManager.Location = new System.Drawing.Point(7, 164);
            this.rbtnClientFeesWeeklyManager.Name = "rbtnClientFeesWeeklyManager";
            this.rbtnClientFeesWeeklyManager.Size = new System.Drawing.Size(65, 19);
            this.rbtnClientFeesWeeklyManager.TabIndex = 51;
            this.rbtnClientFeesWeeklyManager.Tag = "Weekly";
            this.rbtnClientFeesWeeklyManager.Text = "Weekly";
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.chk_ClientFeesStaffMembersPartner);
            this.groupBox10.Controls.Add(this.chk_ClientFeesByEMailPartner);
            this.groupBox10.Controls.Add(this.chk_ClientFeesBySMSPartner);
            this.groupBox10.Controls.Add(this.rbtnClientFeesJustOncePartner);
            this.groupBox10.Controls.Add(this.rbtnClientFeesDailyPartner);
            this.groupBox10.Controls.Add(this.rbtnClientFeesWeeklyPartner);
            this.groupBox10.Location = new System.Drawing.Point(147, 34);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(140, 199);
            this.groupBox10.TabIndex = 55;
            this.groupBox10.TabStop = false;
            // 
            // chk_ClientFeesStaffMembersPartner
            // 
            this.chk_ClientFeesStaffMembersPartner.Location = new System.Drawing.Point(7, 14);
            this.chk_ClientFeesStaffMembersPartner.Name = "chk_ClientFeesStaffMembersPartner";
            this.chk_ClientFeesStaffMembersPartner.Properties.AllowFocused = false;
            this.chk_ClientFeesStaffMembersPartner.Properties.Caption = "Client\'s Partner";
            this.chk_ClientFeesStaffMembersPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientFeesStaffMembersPartner.Size = new System.Drawing.Size(132, 19);
            this.chk_ClientFeesStaffMembersPartner.TabIndex = 1;
            this.chk_ClientFeesStaffMembersPartner.Tag = "Client\'s Partner";
            // 
            // chk_ClientFeesByEMailPartner
            // 
            this.chk_ClientFeesByEMailPartner.Location = new System.Drawing.Point(7, 56);
            this.chk_ClientFeesByEMailPartner.Name = "chk_ClientFeesByEMailPartner";
            this.chk_ClientFeesByEMailPartner.Properties.AllowFocused = false;
            this.chk_ClientFeesByEMailPartner.Properties.Caption = "By E-Mail";
            this.chk_ClientFeesByEMailPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientFeesByEMailPartner.Size = new System.Drawing.Size(92, 19);
            this.chk_ClientFeesByEMailPartner.TabIndex = 40;
            this.chk_ClientFeesByEMailPartner.Tag = "By E-Mail";
            // 
            // chk_ClientFeesBySMSPartner
            // 
            this.chk_ClientFeesBySMSPartner.Location = new System.Drawing.Point(7, 74);
            this.chk_ClientFeesBySMSPartner.Name = "chk_ClientFeesBySMSPartner";
            this.chk_ClientFeesBySMSPartner.Properties.AllowFocused = false;
            this.chk_ClientFeesBySMSPartner.Properties.Caption = "By SMS";
            this.chk_ClientFeesBySMSPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientFeesBySMSPartner.Size = new System.Drawing.Size(110, 19);
            this.chk_ClientFeesBySMSPartner.TabIndex = 41;
            this.chk_ClientFeesBySMSPartner.Tag = "By SMS";
            // 
            // rbtnClientFeesJustOncePartner
            // 
            this.rbtnClientFeesJustOncePartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientFeesJustOncePartner.Location = new System.Drawing.Point(7, 125);
            this.rbtnClientFeesJustOncePartner.Name = "rbtnClientFeesJustOncePartner";
            this.rbtnClientFeesJustOncePartner.Size = new System.Drawing.Size(91, 19);
            this.rbtnClientFeesJustOncePartner.TabIndex = 52;
            this.rbtnClientFeesJustOncePartner.Tag = "Just Once";
            this.rbtnClientFeesJustOncePartner.Text = "Just Once";
            // 
            // rbtnClientFeesDailyPartner
            // 
            this.rbtnClientFeesDailyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientFeesDailyPartner.Location = new System.Drawing.Point(7, 144);
            this.rbtnClientFeesDailyPartner.Name = "rbtnClientFeesDailyPartner";
            this.rbtnClientFeesDailyPartner.Size = new System.Drawing.Size(48, 19);
            this.rbtnClientFeesDailyPartner.TabIndex = 53;
            this.rbtnClientFeesDailyPartner.Tag = "Daily";
            this.rbtnClientFeesDailyPartner.Text = "Daily";
            // 
            // rbtnClientFeesWeeklyPartner
            // 
            this.rbtnClientFeesWeeklyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientFeesWeeklyPartner.Location = new System.Drawing.Point(7, 164);
            this.rbtnClientFeesWeeklyPartner.Name = "rbtnClientFeesWeeklyPartner";
            this.rbtnClientFeesWeeklyPartner.Size = new System.Drawing.Size(65, 19);
            this.rbtnClientFeesWeeklyPartner.TabIndex = 54;
            this.rbtnClientFeesWeeklyPartner.Tag = "Weekly";
            this.rbtnClientFeesWeeklyPartner.Text = "Weekly";
            // 
            // labelControl10
            // 
            this.labelControl10.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl10.Location = new System.Drawing.Point(5, 160);
            this.labelControl10.Name = "labelControl10";
            this.labelControl10.Size = new System.Drawing.Size(129, 13);
            this.labelControl10.TabIndex = 36;
            this.labelControl10.Text = "What Alert Frequency?";
            // 
            // labelControl11
            // 
            this.labelControl11.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl11.Location = new System.Drawing.Point(8, 92);
            this.labelControl11.Name = "labelControl11";
            this.labelControl11.Size = new System.Drawing.Size(126, 13);
            this.labelControl11.TabIndex = 35;
            this.labelControl11.Text = "How are they Alerted?";
            // 
            // labelControl12
            // 
            this.labelControl12.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl12.Location = new System.Drawing.Point(8, 52);
            this.labelControl12.Name = "labelControl12";
            this.labelControl12.Size = new System.Drawing.Size(112, 13);
            this.labelControl12.TabIndex = 34;
            this.labelControl12.Text = "Who gets the Alert?";
            // 
            // tbpClientWIPBudget
            // 
            this.tbpClientWIPBudget.Controls.Add(this.panel15);
            this.tbpClientWIPBudget.Controls.Add(this.panel10);
            this.tbpClientWIPBudget.Controls.Add(this.groupBox19);
            this.tbpClientWIPBudget.Location = new System.Drawing.Point(4, 22);
            this.tbpClientWIPBudget.Name = "tbpClientWIPBudget";
            this.tbpClientWIPBudget.Padding = new System.Windows.Forms.Padding(3);
            this.tbpClientWIPBudget.Size = new System.Drawing.Size(670, 286);
            this.tbpClientWIPBudget.TabIndex = 4;
            this.tbpClientWIPBudget.Text = "Client WIP Budget";
            this.tbpClientWIPBudget.UseVisualStyleBackColor = true;
            // 
            // panel15
            // 
            this.panel15.Controls.Add(this.txtEmailSendToClientWIPBudget);
            this.panel15.Controls.Add(this.labelControl20);
            this.panel15.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel15.Location = new System.Drawing.Point(3, 251);
            this.panel15.Name = "panel15";
            this.panel15.Size = new System.Drawing.Size(664, 32);
            this.panel15.TabIndex = 40;
            // 
            // txtEmailSendToClientWIPBudget
            // 
            this.txtEmailSendToClientWIPBudget.Location = new System.Drawing.Point(164, 6);
            this.txtEmailSendToClientWIPBudget.Name = "txtEmailSendToClientWIPBudget";
            this.txtEmailSendToClientWIPBudget.Size = new System.Drawing.Size(425, 20);
            this.txtEmailSendToClientWIPBudget.TabIndex = 36;
            // 
            // labelControl20
            // 
            this.labelControl20.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl20.Location = new System.Drawing.Point(3, 8);
            this.labelControl20.Name = "labelControl20";
            this.labelControl20.Size = new System.Drawing.Size(155, 13);
            this.labelControl20.TabIndex = 35;
            this.labelControl20.Text = "E-Mail will also be sent to : -";
            // 
            // panel10
            // 
            this.panel10.Controls.Add(this.chk_ClientWIP);
            this.panel10.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel10.Location = new System.Drawing.Point(3, 3);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(664, 31);
            this.panel10.TabIndex = 31;
            // 
            // chk_ClientWIP
            // 
            this.chk_ClientWIP.Location = new System.Drawing.Point(3, 3);
            this.chk_ClientWIP.Name = "chk_ClientWIP";
            this.chk_ClientWIP.Properties.AllowFocused = false;
            this.chk_ClientWIP.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.chk_ClientWIP.Properties.Appearance.Options.UseFont = true;
            this.chk_ClientWIP.Properties.Caption = "Client WIP Budget";
            this.chk_ClientWIP.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientWIP.Size = new System.Drawing.Size(144, 19);
            this.chk_ClientWIP.TabIndex = 23;
            this.chk_ClientWIP.Tag = "Client WIP Budget";
            // 
            // groupBox19
            // 
            this.groupBox19.Controls.Add(this.groupBox20);
            this.groupBox19.Controls.Add(this.groupBox14);
            this.groupBox19.Controls.Add(this.groupBox13);
            this.groupBox19.Controls.Add(this.labelControl13);
            this.groupBox19.Controls.Add(this.labelControl14);
            this.groupBox19.Controls.Add(this.labelControl15);
            this.groupBox19.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox19.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox19.Location = new System.Drawing.Point(3, 3);
            this.groupBox19.Name = "groupBox19";
            this.groupBox19.Size = new System.Drawing.Size(664, 280);
            this.groupBox19.TabIndex = 30;
            this.groupBox19.TabStop = false;
            // 
            // groupBox20
            // 
            this.groupBox20.Controls.Add(this.chk_ClientWIPStaffMember);
            this.groupBox20.Controls.Add(this.chk_ClientWIPByEMailStaff);
            this.groupBox20.Controls.Add(this.rbtnClientWIPJustOnceStaff);
            this.groupBox20.Controls.Add(this.rbtnClientWIPWeeklyStaff);
            this.groupBox20.Controls.Add(this.rbtnClientWIPDailyStaff);
            this.groupBox20.Controls.Add(this.chk_ClientWIPBySMSStaff);
            this.groupBox20.Location = new System.Drawing.Point(449, 34);
            this.groupBox20.Name = "groupBox20";
            this.groupBox20.Size = new System.Drawing.Size(140, 199);
            this.groupBox20.TabIndex = 57;
            this.groupBox20.TabStop = false;
            this.groupBox20.Visible = false;
            // 
            // chk_ClientWIPStaffMember
            // 
            this.chk_ClientWIPStaffMember.Location = new System.Drawing.Point(7, 14);
            this.chk_ClientWIPStaffMember.Name = "chk_ClientWIPStaffMember";
            this.chk_ClientWIPStaffMember.Properties.AllowFocused = false;
            this.chk_ClientWIPStaffMember.Properties.Caption = "Staff Member";
            this.chk_ClientWIPStaffMember.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientWIPStaffMember.Size = new System.Drawing.Size(141, 19);
            this.chk_ClientWIPStaffMember.TabIndex = 3;
            this.chk_ClientWIPStaffMember.Tag = "Staff Member";
            this.chk_ClientWIPStaffMember.Visible = false;
            // 
            // chk_ClientWIPByEMailStaff
            // 
            this.chk_ClientWIPByEMailStaff.Location = new System.Drawing.Point(7, 56);
            this.chk_ClientWIPByEMailStaff.Name = "chk_ClientWIPByEMailStaff";
            this.chk_ClientWIPByEMailStaff.Properties.AllowFocused = false;
            this.chk_ClientWIPByEMailStaff.Properties.Caption = "By E-Mail";
            this.chk_ClientWIPByEMailStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientWIPByEMailStaff.Size = new System.Drawing.Size(92, 19);
            this.chk_ClientWIPByEMailStaff.TabIndex = 1;
            this.chk_ClientWIPByEMailStaff.Tag = "By E-Mail";
            // 
            // rbtnClientWIPJustOnceStaff
            // 
            this.rbtnClientWIPJustOnceStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientWIPJustOnceStaff.Location = new System.Drawing.Point(7, 125);
            this.rbtnClientWIPJustOnceStaff.Name = "rbtnClientWIPJustOnceStaff";
            this.rbtnClientWIPJustOnceStaff.Size = new System.Drawing.Size(91, 19);
            this.rbtnClientWIPJustOnceStaff.TabIndex = 1;
            this.rbtnClientWIPJustOnceStaff.Tag = "Just Once";
            this.rbtnClientWIPJustOnceStaff.Text = "Just Once";
            // 
            // rbtnClientWIPWeeklyStaff
            // 
            this.rbtnClientWIPWeeklyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientWIPWeeklyStaff.Location = new System.Drawing.Point(7, 164);
            this.rbtnClientWIPWeeklyStaff.Name = "rbtnClientWIPWeeklyStaff";
            this.rbtnClientWIPWeeklyStaff.Size = new System.Drawing.Size(65, 19);
            this.rbtnClientWIPWeeklyStaff.TabIndex = 3;
            this.rbtnClientWIPWeeklyStaff.Tag = "Weekly";
            this.rbtnClientWIPWeeklyStaff.Text = "Weekly";
            // 
            // rbtnClientWIPDailyStaff
            // 
            this.rbtnClientWIPDailyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientWIPDailyStaff.Location = new System.Drawing.Point(7, 144);
            this.rbtnClientWIPDailyStaff.Name = "rbtnClientWIPDailyStaff";
            this.rbtnClientWIPDailyStaff.Size = new System.Drawing.Size(48, 19);
            this.rbtnClientWIPDailyStaff.TabIndex = 2;
            this.rbtnClientWIPDailyStaff.Tag = "Daily";
            this.rbtnClientWIPDailyStaff.Text = "Daily";
            // 
            // chk_ClientWIPBySMSStaff
            // 
            this.chk_ClientWIPBySMSStaff.Location = new System.Drawing.Point(7, 74);
            this.chk_ClientWIPBySMSStaff.Name = "chk_ClientWIPBySMSStaff";
            this.chk_ClientWIPBySMSStaff.Properties.AllowFocused = false;
            this.chk_ClientWIPBySMSStaff.Properties.Caption = "By SMS";
            this.chk_ClientWIPBySMSStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientWIPBySMSStaff.Size = new System.Drawing.Size(110, 19);
            this.chk_ClientWIPBySMSStaff.TabIndex = 2;
            this.chk_ClientWIPBySMSStaff.Tag = "By SMS";
            // 
            // groupBox14
            // 
            this.groupBox14.Controls.Add(this.chk_ClientWIPStaffMembersManager);
            this.groupBox14.Controls.Add(this.chk_ClientWIPByEMailManager);
            this.groupBox14.Controls.Add(this.chk_ClientWIPBySMSManager);
            this.groupBox14.Controls.Add(this.rbtnClientWIPJustOnceManager);
            this.groupBox14.Controls.Add(this.rbtnClientWIPDailyManager);
            this.groupBox14.Controls.Add(this.rbtnClientWIPWeeklyManager);
            this.groupBox14.Location = new System.Drawing.Point(295, 34);
            this.groupBox14.Name = "groupBox14";
            this.groupBox14.Size = new System.Drawing.Size(140, 199);
            this.groupBox14.TabIndex = 56;
            this.groupBox14.TabStop = false;
            // 
            // chk_ClientWIPStaffMembersManager
            // 
            this.chk_ClientWIPStaffMembersManager.Location = new System.Drawing.Point(7, 14);
            this.chk_ClientWIPStaffMembersManager.Name = "chk_ClientWIPStaffMembersManager";
            this.chk_ClientWIPStaffMembersManager.Properties.AllowFocused = false;
            this.chk_ClientWIPStaffMembersManager.Properties.Caption = "Client\'s Manager";
            this.chk_ClientWIPStaffMembersManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientWIPStaffMembersManager.Size = new System.Drawing.Size(145, 19);
            this.chk_ClientWIPStaffMembersManager.TabIndex = 2;
            this.chk_ClientWIPStaffMembersManager.Tag = "Client\'s Manager";
            // 
            // chk_ClientWIPByEMailManager
            // 
            this.chk_ClientWIPByEMailManager.Location = new System.Drawing.Point(7, 56);
            this.chk_ClientWIPByEMailManager.Name = "chk_ClientWIPByEMailManager";
            this.chk_ClientWIPByEMailManager.Properties.AllowFocused = false;
            this.chk_ClientWIPByEMailManager.Properties.Caption = "By E-Mail";
            this.chk_ClientWIPByEMailManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientWIPByEMailManager.Size = new System.Drawing.Size(92, 19);
            this.chk_ClientWIPByEMailManager.TabIndex = 38;
            this.chk_ClientWIPByEMailManager.Tag = "By E-Mail";
            // 
            // chk_ClientWIPBySMSManager
            // 
            this.chk_ClientWIPBySMSManager.Location = new System.Drawing.Point(7, 74);
            this.chk_ClientWIPBySMSManager.Name = "chk_ClientWIPBySMSManager";
            this.chk_ClientWIPBySMSManager.Properties.AllowFocused = false;
            this.chk_ClientWIPBySMSManager.Properties.Caption = "By SMS";
            this.chk_ClientWIPBySMSManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientWIPBySMSManager.Size = new System.Drawing.Size(110, 19);
            this.chk_ClientWIPBySMSManager.TabIndex = 39;
            this.chk_ClientWIPBySMSManager.Tag = "By SMS";
            // 
            // rbtnClientWIPJustOnceManager
            // 
            this.rbtnClientWIPJustOnceManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientWIPJustOnceManager.Location = new System.Drawing.Point(7, 125);
            this.rbtnClientWIPJustOnceManager.Name = "rbtnClientWIPJustOnceManager";
            this.rbtnClientWIPJustOnceManager.Size = new System.Drawing.Size(91, 19);
            this.rbtnClientWIPJustOnceManager.TabIndex = 49;
            this.rbtnClientWIPJustOnceManager.Tag = "Just Once";
            this.rbtnClientWIPJustOnceManager.Text = "Just Once";
            // 
            // rbtnClientWIPDailyManager
            // 
            this.rbtnClientWIPDailyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientWIPDailyManager.Location = new System.Drawing.Point(7, 144);
            this.rbtnClientWIPDailyManager.Name = "rbtnClientWIPDailyManager";
            this.rbtnClientWIPDailyManager.Size = new System.Drawing.Size(48, 19);
            this.rbtnClientWIPDailyManager.TabIndex = 50;
            this.rbtnClientWIPDailyManager.Tag = "Daily";
            this.rbtnClientWIPDailyManager.Text = "Daily";
            // 
            // rbtnClientWIPWeeklyManager
            // 
            this.rbtnClientWIPWeeklyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientWIPWeeklyManager.Location = new System.Drawing.Point(7, 164);
            this.rbtnClientWIPWeeklyManager.Name = "rbtnClientWIPWeeklyManager";
            this.rbtnClientWIPWeeklyManager.Size = new System.Drawing.Size(65, 19);
            this.rbtnClientWIPWeeklyManager.TabIndex = 51;
            this.rbtnClientWIPWeeklyManager.Tag = "Weekly";
            this.rbtnClientWIPWeeklyManager.Text = "Weekly";
            // 
            // groupBox13
            // 
            this.groupBox13.Controls.Add(this.chk_ClientWIPStaffMembersPartner);
            this.groupBox13.Controls.Add(this.chk_ClientWIPByEMailPartner);
            this.groupBox13.Controls.Add(this.chk_ClientWIPBySMSPartner);
            this.groupBox13.Controls.Add(this.rbtnClientWIPJustOncePartner);
            this.groupBox13.Controls.Add(this.rbtnClientWIPDailyPartner);
            this.groupBox13.Controls.Add(this.rbtnClientWIPWeeklyPartner);
            this.groupBox13.Location = new System.Drawing.Point(147, 34);
            this.groupBox13.Name = "groupBox13";
            this.groupBox13.Size = new System.Drawing.Size(140, 199);
            this.groupBox13.TabIndex = 55;
            this.groupBox13.TabStop = false;
            // 
            // chk_ClientWIPStaffMembersPartner
            // 
            this.chk_ClientWIPStaffMembersPartner.Location = new System.Drawing.Point(7, 14);
            this.chk_ClientWIPStaffMembersPartner.Name = "chk_ClientWIPStaffMembersPartner";
            this.chk_ClientWIPStaffMembersPartner.Properties.AllowFocused = false;
            this.chk_ClientWIPStaffMembersPartner.Properties.Caption = "Client\'s Partner";
            this.chk_ClientWIPStaffMembersPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientWIPStaffMembersPartner.Size = new System.Drawing.Size(132, 19);
            this.chk_ClientWIPStaffMembersPartner.TabIndex = 1;
            this.chk_ClientWIPStaffMembersPartner.Tag = "Client\'s Partner";
            // 
            // chk_ClientWIPByEMailPartner
            // 
            this.chk_ClientWIPByEMailPartner.Location = new System.Drawing.Point(7, 56);
            this.chk_ClientWIPByEMailPartner.Name = "chk_ClientWIPByEMailPartner";
            this.chk_ClientWIPByEMailPartner.Properties.AllowFocused = false;
            this.chk_ClientWIPByEMailPartner.Properties.Caption = "By E-Mail";
            this.chk_ClientWIPByEMailPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientWIPByEMailPartner.Size = new System.Drawing.Size(92, 19);
            this.chk_ClientWIPByEMailPartner.TabIndex = 40;
            this.chk_ClientWIPByEMailPartner.Tag = "By E-Mail";
            // 
            // chk_ClientWIPBySMSPartner
            // 
            this.chk_ClientWIPBySMSPartner.Location = new System.Drawing.Point(7, 74);
            this.chk_ClientWIPBySMSPartner.Name = "chk_ClientWIPBySMSPartner";
            this.chk_ClientWIPBySMSPartner.Properties.AllowFocused = false;
            this.chk_ClientWIPBySMSPartner.Properties.Caption = "By SMS";
            this.chk_ClientWIPBySMSPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_ClientWIPBySMSPartner.Size = new System.Drawing.Size(110, 19);
            this.chk_ClientWIPBySMSPartner.TabIndex = 41;
            this.chk_ClientWIPBySMSPartner.Tag = "By SMS";
            // 
            // rbtnClientWIPJustOncePartner
            // 
            this.rbtnClientWIPJustOncePartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientWIPJustOncePartner.Location = new System.Drawing.Point(7, 125);
            this.rbtnClientWIPJustOncePartner.Name = "rbtnClientWIPJustOncePartner";
            this.rbtnClientWIPJustOncePartner.Size = new System.Drawing.Size(91, 19);
            this.rbtnClientWIPJustOncePartner.TabIndex = 52;
            this.rbtnClientWIPJustOncePartner.Tag = "Just Once";
            this.rbtnClientWIPJustOncePartner.Text = "Just Once";
            // 
            // rbtnClientWIPDailyPartner
            // 
            this.rbtnClientWIPDailyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientWIPDailyPartner.Location = new System.Drawing.Point(7, 144);
            this.rbtnClientWIPDailyPartner.Name = "rbtnClientWIPDailyPartner";
            this.rbtnClientWIPDailyPartner.Size = new System.Drawing.Size(48, 19);
            this.rbtnClientWIPDailyPartner.TabIndex = 53;
            this.rbtnClientWIPDailyPartner.Tag = "Daily";
            this.rbtnClientWIPDailyPartner.Text = "Daily";
            // 
            // rbtnClientWIPWeeklyPartner
            // 
            this.rbtnClientWIPWeeklyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnClientWIPWeeklyPartner.Location = new System.Drawing.Point(7, 164);
            this.rbtnClientWIPWeeklyPartner.Name = "rbtnClientWIPWeeklyPartner";
            this.rbtnClientWIPWeeklyPartner.Size = new System.Drawing.Size(65, 19);
            this.rbtnClientWIPWeeklyPartner.TabIndex = 54;
            this.rbtnClientWIPWeeklyPartner.Tag = "Weekly";
            this.rbtnClientWIPWeeklyPartner.Text = "Weekly";
            // 
            // labelControl13
            // 
            this.labelControl13.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl13.Location = new System.Drawing.Point(5, 160);
            this.labelControl13.Name = "labelControl13";
            this.labelControl13.Size = new System.Drawing.Size(129, 13);
            this.labelControl13.TabIndex = 36;
            this.labelControl13.Text = "What Alert Frequency?";
            // 
            // labelControl14
            // 
            this.labelControl14.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl14.Location = new System.Drawing.Point(8, 92);
            this.labelControl14.Name = "labelControl14";
            this.labelControl14.Size = new System.Drawing.Size(126, 13);
            this.labelControl14.TabIndex = 35;
            this.labelControl14.Text = "How are they Alerted?";
            // 
            // labelControl15
            // 
            this.labelControl15.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl15.Location = new System.Drawing.Point(8, 52);
            this.labelControl15.Name = "labelControl15";
            this.labelControl15.Size = new System.Drawing.Size(112, 13);
            this.labelControl15.TabIndex = 34;
            this.labelControl15.Text = "Who gets the Alert?";
            // 
            // tbpJobFeesBuget
            // 
            this.tbpJobFeesBuget.Controls.Add(this.panel3);
            this.tbpJobFeesBuget.Controls.Add(this.panel4);
            this.tbpJobFeesBuget.Controls.Add(this.groupBox33);
            this.tbpJobFeesBuget.Location = new System.Drawing.Point(4, 22);
            this.tbpJobFeesBuget.Name = "tbpJobFeesBuget";
            this.tbpJobFeesBuget.Size = new System.Drawing.Size(670, 286);
            this.tbpJobFeesBuget.TabIndex = 7;
            this.tbpJobFeesBuget.Text = "Job Fees Budget";
            this.tbpJobFeesBuget.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.txtEmailSendToJobFeesBudget);
            this.panel3.Controls.Add(this.labelControl33);
            this.panel3.Location = new System.Drawing.Point(3, 251);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(664, 31);
            this.panel3.TabIndex = 46;
            // 
            // txtEmailSendToJobFeesBudget
            // 
            this.txtEmailSendToJobFeesBudget.Location = new System.Drawing.Point(164, 6);
            this.txtEmailSendToJobFeesBudget.Name = "txtEmailSendToJobFeesBudget";
            this.txtEmailSendToJobFeesBudget.Size = new System.Drawing.Size(425, 20);
            this.txtEmailSendToJobFeesBudget.TabIndex = 36;
            // 
            // labelControl33
            // 
            this.labelControl33.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl33.Location = new System.Drawing.Point(3, 8);
            this.labelControl33.Name = "labelControl33";
            this.labelControl33.Size = new System.Drawing.Size(155, 13);
            this.labelControl33.TabIndex = 35;
            this.labelControl33.Text = "E-Mail will also be sent to : -";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.chk_JobFees);
            this.panel4.Location = new System.Drawing.Point(3, 3);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(664, 31);
            this.panel4.TabIndex = 45;
            // 
            // chk_JobFees
            // 
            this.chk_JobFees.Location = new System.Drawing.Point(3, 3);
            this.chk_JobFees.Name = "chk_JobFees";
            this.chk_JobFees.Properties.AllowFocused = false;
            this.chk_JobFees.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.chk_JobFees.Properties.Appearance.Options.UseFont = true;
            this.chk_JobFees.Properties.Caption = "Job Fees Budget";
            this.chk_JobFees.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_JobFees.Size = new System.Drawing.Size(144, 19);
            this.chk_JobFees.TabIndex = 23;
            this.chk_JobFees.Tag = "Job Fees Budget";
            // 
            // groupBox33
            // 
            this.groupBox33.Controls.Add(this.groupBox34);
            this.groupBox33.Controls.Add(this.groupBox35);
            this.groupBox33.Controls.Add(this.groupBox36);
            this.groupBox33.Controls.Add(this.labelControl34);
            this.groupBox33.Controls.Add(this.labelControl35);
            this.groupBox33.Controls.Add(this.labelControl36);
            this.groupBox33.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox33.Location = new System.Drawing.Point(3, 3);
            this.groupBox33.Name = "groupBox33";
            this.groupBox33.Size = new System.Drawing.Size(664, 280);
            this.groupBox33.TabIndex = 44;
            this.groupBox33.TabStop = false;
            // 
            // groupBox34
            // 
            this.groupBox34.Controls.Add(this.chk_JobFeesStaffMember);
            this.groupBox34.Controls.Add(this.chk_JobFeesByEMailStaff);
            this.groupBox34.Controls.Add(this.rbtnJobFeesJustOnceStaff);
            this.groupBox34.Controls.Add(this.rbtnJobFeesWeeklyStaff);
            this.groupBox34.Controls.Add(this.rbtnJobFeesDailyStaff);
            this.groupBox34.Controls.Add(this.chk_JobFeesBySMSStaff);
            this.groupBox34.Location = new System.Drawing.Point(449, 35);
            this.groupBox34.Name = "groupBox34";
            this.groupBox34.Size = new System.Drawing.Size(140, 199);
            this.groupBox34.TabIndex = 57;
            this.groupBox34.TabStop = false;
            this.groupBox34.Visible = false;
            // 
            // chk_JobFeesStaffMember
            // 
            this.chk_JobFeesStaffMember.Location = new System.Drawing.Point(7, 14);
            this.chk_JobFeesStaffMember.Name = "chk_JobFeesStaffMember";
            this.chk_JobFeesStaffMember.Properties.AllowFocused = false;
            this.chk_JobFeesStaffMember.Properties.Caption = "Staff Member";
            this.chk_JobFeesStaffMember.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_JobFeesStaffMember.Size = new System.Drawing.Size(141, 19);
            this.chk_JobFeesStaffMember.TabIndex = 3;
            this.chk_JobFeesStaffMember.Tag = "Staff Member";
            this.chk_JobFeesStaffMember.Visible = false;
            // 
            // chk_JobFeesByEMailStaff
            // 
            this.chk_JobFeesByEMailStaff.Location = new System.Drawing.Point(7, 56);
            this.chk_JobFeesByEMailStaff.Name = "chk_JobFeesByEMailStaff";
            this.chk_JobFeesByEMailStaff.Properties.AllowFocused = false;
            this.chk_JobFeesByEMailStaff.Properties.Caption = "By E-Mail";
            this.chk_JobFeesByEMailStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_JobFeesByEMailStaff.Size = new System.Drawing.Size(92, 19);
            this.chk_JobFeesByEMailStaff.TabIndex = 1;
            this.chk_JobFeesByEMailStaff.Tag = "By E-Mail";
            // 
            // rbtnJobFeesJustOnceStaff
            // 
            this.rbtnJobFeesJustOnceStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnJobFeesJustOnceStaff.Location = new System.Drawing.Point(7, 125);
            this.rbtnJobFeesJustOnceStaff.Name = "rbtnJobFeesJustOnceStaff";
            this.rbtnJobFeesJustOnceStaff.Size = new System.Drawing.Size(91, 19);
            this.rbtnJobFeesJustOnceStaff.TabIndex = 1;
            this.rbtnJobFeesJustOnceStaff.Tag = "Just Once";
            this.rbtnJobFeesJustOnceStaff.Text = "Just Once";
            // 
            // rbtnJobFeesWeeklyStaff
            // 
            this.rbtnJobFeesWeeklyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnJobFeesWeeklyStaff.Location = new System.Drawing.Point(7, 164);
            this.rbtnJobFeesWeeklyStaff.Name = "rbtnJobFeesWeeklyStaff";
            this.rbtnJobFeesWeeklyStaff.Size = new System.Drawing.Size(65, 19);
            this.rbtnJobFeesWeeklyStaff.TabIndex = 3;
            this.rbtnJobFeesWeeklyStaff.Tag = "Weekly";
            this.rbtnJobFeesWeeklyStaff.Text = "Weekly";
            // 
            // rbtnJobFeesDailyStaff
            // 
            this.rbtnJobFeesDailyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnJobFeesDailyStaff.Location = new System.Drawing.Point(7, 144);
            this.rbtnJobFeesDailyStaff.Name = "rbtnJobFeesDailyStaff";
            this.rbtnJobFeesDailyStaff.Size = new System.Drawing.Size(48, 19);
            this.rbtnJobFeesDailyStaff.TabIndex = 2;
            this.rbtnJobFeesDailyStaff.Tag = "Daily";
            this.rbtnJobFeesDailyStaff.Text = "Daily";
            // 
            // chk_JobFeesBySMSStaff
            // 
            this.chk_JobFeesBySMSStaff.Location = new System.Drawing.Point(7, 74);
            this.chk_JobFeesBySMSStaff.Name = "chk_JobFeesBySMSStaff";
            this.chk_JobFeesBySMSStaff.Properties.AllowFocused = false;
            this.chk_JobFeesBySMSStaff.Properties.Caption = "By SMS";
            this.chk_JobFeesBySMSStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_JobFeesBySMSStaff.Size = new System.Drawing.Size(110, 19);
            this.chk_JobFeesBySMSStaff.TabIndex = 2;
            this.chk_JobFeesBySMSStaff.Tag = "By SMS";
            // 
            // groupBox35
            // 
            this.groupBox35.Controls.Add(this.chk_JobFeesStaffMembersManager);
            this.groupBox35.Controls.Add(this.chk_JobFeesByEMailManager);
            this.groupBox35.Controls.Add(this.chk_JobFeesBySMSManager);
            this.groupBox35.Controls.Add(this.rbtnJobFeesJustOnceManager);
            this.groupBox35.Controls.Add(this.rbtnJobFeesDailyManager);
            this.groupBox35.Controls.Add(this.rbtnJobFeesWeeklyManager);
            this.groupBox35.Location = new System.Drawing.Point(295, 34);
            this.groupBox35.Name = "groupBox35";
            this.groupBox35.Size = new System.Drawing.Size(140, 199);
            this.groupBox35.TabIndex = 56;
            this.groupBox35.TabStop = false;
            // 
            // chk_JobFeesStaffMembersManager
            // 
            this.chk_JobFeesStaffMembersManager.Location = new System.Drawing.Point(7, 14);
            this.chk_JobFeesStaffMembersManager.Name = "chk_JobFeesStaffMembersManager";
            this.chk_JobFeesStaffMembersManager.Properties.AllowFocused = false;
            this.chk_JobFeesStaffMembersManager.Properties.Caption = "Job\'s Manager";
            this.chk_JobFeesStaffMembersManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_JobFeesStaffMembersManager.Size = new System.Drawing.Size(145, 19);
            this.chk_JobFeesStaffMembersManager.TabIndex = 2;
            this.chk_JobFeesStaffMembersManager.Tag = "Job\'s Manager";
            // 
            // chk_JobFeesByEMailManager
            // 
            this.chk_JobFeesByEMailManager.Location = new System.Drawing.Point(7, 56);
            this.chk_JobFeesByEMailManager.Name = "chk_JobFeesByEMailManager";
            this.chk_JobFeesByEMailManager.Properties.AllowFocused = false;
            this.chk_JobFeesByEMailManager.Properties.Caption = "By E-Mail";
            this.chk_JobFeesByEMailManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_JobFeesByEMailManager.Size = new System.Drawing.Size(92, 19);
            this.chk_JobFeesByEMailManager.TabIndex = 38;
            this.chk_JobFeesByEMailManager.Tag = "By E-Mail";
            // 
            // chk_JobFeesBySMSManager
            // 
            this.chk_JobFeesBySMSManager.Location = new System.Drawing.Point(7, 74);
            this.chk_JobFeesBySMSManager.Name = "chk_JobFeesBySMSManager";
            this.chk_JobFeesBySMSManager.Properties.AllowFocused = false;
            this.chk_JobFeesBySMSManager.Properties.Caption = "By SMS";
            this.chk_JobFeesBySMSManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_JobFeesBySMSManager.Size = new System.Drawing.Size(110, 19);
            this.chk_JobFeesBySMSManager.TabIndex = 39;
            this.chk_JobFeesBySMSManager.Tag = "By SMS";
            // 
            // rbtnJobFeesJustOnceManager
            // 
            this.rbtnJobFeesJustOnceManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnJobFeesJustOnceManager.Location = new System.Drawing.Point(7, 125);
            this.rbtnJobFeesJustOnceManager.Name = "rbtnJobFeesJustOnceManager";
            this.rbtnJobFeesJustOnceManager.Size = new System.Drawing.Size(91, 19);
            this.rbtnJobFeesJustOnceManager.TabIndex = 49;
            this.rbtnJobFeesJustOnceManager.Tag = "Just Once";
            this.rbtnJobFeesJustOnceManager.Text = "Just Once";
            // 
            // rbtnJobFeesDailyManager
            // 
            this.rbtnJobFeesDailyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnJobFeesDailyManager.Location = new System.Drawing.Point(7, 144);
            this.rbtnJobFeesDailyManager.Name = "rbtnJobFeesDailyManager";
            this.rbtnJobFeesDailyManager.Size = new System.Drawing.Size(48, 19);
            this.rbtnJobFeesDailyManager.TabIndex = 50;
            this.rbtnJobFeesDailyManager.Tag = "Daily";
            this.rbtnJobFeesDailyManager.Text = "Daily";
            // 
            // rbtnJobFeesWeeklyManager
            // 
            this.rbtnJobFeesWeeklyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnJobFeesWeeklyManager.Location = new System.Drawing.Point(7, 164);
            this.rbtnJobFeesWeeklyManager.Name = "rbtnJobFeesWeeklyManager";
            this.rbtnJobFeesWeeklyManager.Size = new System.Drawing.Size(65, 19);
            this.rbtnJobFeesWeeklyManager.TabIndex = 51;
            this.rbtnJobFeesWeeklyManager.Tag = "Weekly";
            this.rbtnJobFeesWeeklyManager.Text = "Weekly";
            // 
            // groupBox36
            // 
            this.groupBox36.Controls.Add(this.chk_JobFeesStaffMembersPartner);
            this.groupBox36.Controls.Add(this.chk_JobFeesByEMailPartner);
            this.groupBox36.Controls.Add(this.chk_JobFeesBySMSPartner);
            this.groupBox36.Controls.Add(this.rbtnJobFeesJustOncePartner);
            this.groupBox36.Controls.Add(this.rbtnJobFeesDailyPartner);
            this.groupBox36.Controls.Add(this.rbtnJobFeesWeeklyPartner);
            this.groupBox36.Location = new System.Drawing.Point(147, 34);
            this.groupBox36.Name = "groupBox36";
            this.groupBox36.Size = new System.Drawing.Size(140, 199);
            this.groupBox36.TabIndex = 55;
            this.groupBox36.TabStop = false;
            // 
            // chk_JobFeesStaffMembersPartner
            // 
            this.chk_JobFeesStaffMembersPartner.Location = new System.Drawing.Point(7, 14);
            this.chk_JobFeesStaffMembersPartner.Name = "chk_JobFeesStaffMembersPartner";
            this.chk_JobFeesStaffMembersPartner.Properties.AllowFocused = false;
            this.chk_JobFeesStaffMembersPartner.Properties.Caption = "Job\'s Partner";
            this.chk_JobFeesStaffMembersPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_JobFeesStaffMembersPartner.Size = new System.Drawing.Size(132, 19);
            this.chk_JobFeesStaffMembersPartner.TabIndex = 1;
            this.chk_JobFeesStaffMembersPartner.Tag = "Job\'s Partner";
            // 
            // chk_JobFeesByEMailPartner
            // 
            this.chk_JobFeesByEMailPartner.Location = new System.Drawing.Point(7, 56);
            this.chk_JobFeesByEMailPartner.Name = "chk_JobFeesByEMailPartner";
            this.chk_JobFeesByEMailPartner.Properties.AllowFocused = false;
            this.chk_JobFeesByEMailPartner.Properties.Caption = "By E-Mail";
            this.chk_JobFeesByEMailPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_JobFeesByEMailPartner.Size = new System.Drawing.Size(92, 19);
            this.chk_JobFeesByEMailPartner.TabIndex = 40;
        }
    }
}

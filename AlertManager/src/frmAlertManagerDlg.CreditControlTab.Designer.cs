namespace AlertManager
{
    partial class frmAlertManagerDlg
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponentPart5()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlertManager.frmAlertManagerDlg));
            // 
            // rbtnCCJustOnceStaff
            // 
            this.rbtnCCJustOnceStaff.Location = new System.Drawing.Point(7, 125);
            this.rbtnCCJustOnceStaff.Name = "rbtnCCJustOnceStaff";
            this.rbtnCCJustOnceStaff.Size = new System.Drawing.Size(91, 19);
            this.rbtnCCJustOnceStaff.TabIndex = 1;
            this.rbtnCCJustOnceStaff.Tag = "Just Once";
            this.rbtnCCJustOnceStaff.Text = "Just Once";
            // 
            // rbtnCCWeeklyStaff
            // 
            this.rbtnCCWeeklyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnCCWeeklyStaff.Location = new System.Drawing.Point(7, 164);
            this.rbtnCCWeeklyStaff.Name = "rbtnCCWeeklyStaff";
            this.rbtnCCWeeklyStaff.Size = new System.Drawing.Size(65, 19);
            this.rbtnCCWeeklyStaff.TabIndex = 3;
            this.rbtnCCWeeklyStaff.Tag = "Weekly";
            this.rbtnCCWeeklyStaff.Text = "Weekly";
            // 
            // rbtnCCDailyStaff
            // 
            this.rbtnCCDailyStaff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnCCDailyStaff.Location = new System.Drawing.Point(7, 144);
            this.rbtnCCDailyStaff.Name = "rbtnCCDailyStaff";
            this.rbtnCCDailyStaff.Size = new System.Drawing.Size(48, 19);
            this.rbtnCCDailyStaff.TabIndex = 2;
            this.rbtnCCDailyStaff.Tag = "Daily";
            this.rbtnCCDailyStaff.Text = "Daily";
            // 
            // chk_CCBySMSStaff
            // 
            this.chk_CCBySMSStaff.Location = new System.Drawing.Point(7, 74);
            this.chk_CCBySMSStaff.Name = "chk_CCBySMSStaff";
            this.chk_CCBySMSStaff.Properties.AllowFocused = false;
            this.chk_CCBySMSStaff.Properties.Caption = "By SMS";
            this.chk_CCBySMSStaff.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_CCBySMSStaff.Size = new System.Drawing.Size(110, 19);
            this.chk_CCBySMSStaff.TabIndex = 2;
            this.chk_CCBySMSStaff.Tag = "By SMS";
            // 
            // groupBox27
            // 
            this.groupBox27.Controls.Add(this.chk_CCStaffMembersManager);
            this.groupBox27.Controls.Add(this.chk_CCByEMailManager);
            this.groupBox27.Controls.Add(this.chk_CCBySMSManager);
            this.groupBox27.Controls.Add(this.rbtnCCJustOnceManager);
            this.groupBox27.Controls.Add(this.rbtnCCDailyManager);
            this.groupBox27.Controls.Add(this.rbtnCCWeeklyManager);
            this.groupBox27.Location = new System.Drawing.Point(295, 34);
            this.groupBox27.Name = "groupBox27";
            this.groupBox27.Size = new System.Drawing.Size(140, 199);
            this.groupBox27.TabIndex = 56;
            this.groupBox27.TabStop = false;
            // 
            // chk_CCStaffMembersManager
            // 
            this.chk_CCStaffMembersManager.Location = new System.Drawing.Point(7, 14);
            this.chk_CCStaffMembersManager.Name = "chk_CCStaffMembersManager";
            this.chk_CCStaffMembersManager.Properties.AllowFocused = false;
            this.chk_CCStaffMembersManager.Properties.Caption = "Client's Manager";
            this.chk_CCStaffMembersManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_CCStaffMembersManager.Size = new System.Drawing.Size(145, 19);
            this.chk_CCStaffMembersManager.TabIndex = 2;
            this.chk_CCStaffMembersManager.Tag = "Client's Manager";
            // 
            // chk_CCByEMailManager
            // 
            this.chk_CCByEMailManager.Location = new System.Drawing.Point(7, 56);
            this.chk_CCByEMailManager.Name = "chk_CCByEMailManager";
            this.chk_CCByEMailManager.Properties.AllowFocused = false;
            this.chk_CCByEMailManager.Properties.Caption = "By E-Mail";
            this.chk_CCByEMailManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_CCByEMailManager.Size = new System.Drawing.Size(92, 19);
            this.chk_CCByEMailManager.TabIndex = 38;
            this.chk_CCByEMailManager.Tag = "By E-Mail";
            // 
            // chk_CCBySMSManager
            // 
            this.chk_CCBySMSManager.Location = new System.Drawing.Point(7, 74);
            this.chk_CCBySMSManager.Name = "chk_CCBySMSManager";
            this.chk_CCBySMSManager.Properties.AllowFocused = false;
            this.chk_CCBySMSManager.Properties.Caption = "By SMS";
            this.chk_CCBySMSManager.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_CCBySMSManager.Size = new System.Drawing.Size(110, 19);
            this.chk_CCBySMSManager.TabIndex = 39;
            this.chk_CCBySMSManager.Tag = "By SMS";
            // 
            // rbtnCCJustOnceManager
            // 
            this.rbtnCCJustOnceManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnCCJustOnceManager.Location = new System.Drawing.Point(7, 125);
            this.rbtnCCJustOnceManager.Name = "rbtnCCJustOnceManager";
            this.rbtnCCJustOnceManager.Size = new System.Drawing.Size(91, 19);
            this.rbtnCCJustOnceManager.TabIndex = 49;
            this.rbtnCCJustOnceManager.Tag = "Just Once";
            this.rbtnCCJustOnceManager.Text = "Just Once";
            // 
            // rbtnCCDailyManager
            // 
            this.rbtnCCDailyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnCCDailyManager.Location = new System.Drawing.Point(7, 144);
            this.rbtnCCDailyManager.Name = "rbtnCCDailyManager";
            this.rbtnCCDailyManager.Size = new System.Drawing.Size(48, 19);
            this.rbtnCCDailyManager.TabIndex = 50;
            this.rbtnCCDailyManager.Tag = "Daily";
            this.rbtnCCDailyManager.Text = "Daily";
            // 
            // rbtnCCWeeklyManager
            // 
            this.rbtnCCWeeklyManager.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnCCWeeklyManager.Location = new System.Drawing.Point(7, 164);
            this.rbtnCCWeeklyManager.Name = "rbtnCCWeeklyManager";
            this.rbtnCCWeeklyManager.Size = new System.Drawing.Size(65, 19);
            this.rbtnCCWeeklyManager.TabIndex = 51;
            this.rbtnCCWeeklyManager.Tag = "Weekly";
            this.rbtnCCWeeklyManager.Text = "Weekly";
            // 
            // groupBox28
            // 
            this.groupBox28.Controls.Add(this.chk_CCStaffMembersPartner);
            this.groupBox28.Controls.Add(this.chk_CCByEMailPartner);
            this.groupBox28.Controls.Add(this.chk_CCBySMSPartner);
            this.groupBox28.Controls.Add(this.rbtnCCJustOncePartner);
            this.groupBox28.Controls.Add(this.rbtnCCDailyPartner);
            this.groupBox28.Controls.Add(this.rbtnCCWeeklyPartner);
            this.groupBox28.Location = new System.Drawing.Point(147, 34);
            this.groupBox28.Name = "groupBox28";
            this.groupBox28.Size = new System.Drawing.Size(140, 199);
            this.groupBox28.TabIndex = 55;
            this.groupBox28.TabStop = false;
            // 
            // chk_CCStaffMembersPartner
            // 
            this.chk_CCStaffMembersPartner.Location = new System.Drawing.Point(7, 14);
            this.chk_CCStaffMembersPartner.Name = "chk_CCStaffMembersPartner";
            this.chk_CCStaffMembersPartner.Properties.AllowFocused = false;
            this.chk_CCStaffMembersPartner.Properties.Caption = "Client's Partner";
            this.chk_CCStaffMembersPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_CCStaffMembersPartner.Size = new System.Drawing.Size(132, 19);
            this.chk_CCStaffMembersPartner.TabIndex = 1;
            this.chk_CCStaffMembersPartner.Tag = "Client's Partner";
            // 
            // chk_CCByEMailPartner
            // 
            this.chk_CCByEMailPartner.Location = new System.Drawing.Point(7, 56);
            this.chk_CCByEMailPartner.Name = "chk_CCByEMailPartner";
            this.chk_CCByEMailPartner.Properties.AllowFocused = false;
            this.chk_CCByEMailPartner.Properties.Caption = "By E-Mail";
            this.chk_CCByEMailPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_CCByEMailPartner.Size = new System.Drawing.Size(92, 19);
            this.chk_CCByEMailPartner.TabIndex = 40;
            this.chk_CCByEMailPartner.Tag = "By E-Mail";
            // 
            // chk_CCBySMSPartner
            // 
            this.chk_CCBySMSPartner.Location = new System.Drawing.Point(7, 74);
            this.chk_CCBySMSPartner.Name = "chk_CCBySMSPartner";
            this.chk_CCBySMSPartner.Properties.AllowFocused = false;
            this.chk_CCBySMSPartner.Properties.Caption = "By SMS";
            this.chk_CCBySMSPartner.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.chk_CCBySMSPartner.Size = new System.Drawing.Size(110, 19);
            this.chk_CCBySMSPartner.TabIndex = 41;
            this.chk_CCBySMSPartner.Tag = "By SMS";
            // 
            // rbtnCCJustOncePartner
            // 
            this.rbtnCCJustOncePartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnCCJustOncePartner.Location = new System.Drawing.Point(7, 125);
            this.rbtnCCJustOncePartner.Name = "rbtnCCJustOncePartner";
            this.rbtnCCJustOncePartner.Size = new System.Drawing.Size(91, 19);
            this.rbtnCCJustOncePartner.TabIndex = 52;
            this.rbtnCCJustOncePartner.Tag = "Just Once";
            this.rbtnCCJustOncePartner.Text = "Just Once";
            // 
            // rbtnCCDailyPartner
            // 
            this.rbtnCCDailyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnCCDailyPartner.Location = new System.Drawing.Point(7, 144);
            this.rbtnCCDailyPartner.Name = "rbtnCCDailyPartner";
            this.rbtnCCDailyPartner.Size = new System.Drawing.Size(48, 19);
            this.rbtnCCDailyPartner.TabIndex = 53;
            this.rbtnCCDailyPartner.Tag = "Daily";
            this.rbtnCCDailyPartner.Text = "Daily";
            // 
            // rbtnCCWeeklyPartner
            // 
            this.rbtnCCWeeklyPartner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnCCWeeklyPartner.Location = new System.Drawing.Point(7, 164);
            this.rbtnCCWeeklyPartner.Name = "rbtnCCWeeklyPartner";
            this.rbtnCCWeeklyPartner.Size = new System.Drawing.Size(65, 19);
            this.rbtnCCWeeklyPartner.TabIndex = 54;
            this.rbtnCCWeeklyPartner.Tag = "Weekly";
            this.rbtnCCWeeklyPartner.Text = "Weekly";
            // 
            // labelControl26
            // 
            this.labelControl26.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl26.Location = new System.Drawing.Point(5, 160);
            this.labelControl26.Name = "labelControl26";
            this.labelControl26.Size = new System.Drawing.Size(129, 13);
            this.labelControl26.TabIndex = 36;
            this.labelControl26.Text = "What Alert Frequency?";
            // 
            // labelControl27
            // 
            this.labelControl27.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl27.Location = new System.Drawing.Point(8, 92);
            this.labelControl27.Name = "labelControl27";
            this.labelControl27.Size = new System.Drawing.Size(126, 13);
            this.labelControl27.TabIndex = 35;
            this.labelControl27.Text = "How are they Alerted?";
            // 
            // labelControl28
            // 
            this.labelControl28.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl28.Location = new System.Drawing.Point(8, 52);
            this.labelControl28.Name = "labelControl28";
            this.labelControl28.Size = new System.Drawing.Size(112, 13);
            this.labelControl28.TabIndex = 34;
            this.labelControl28.Text = "Who gets the Alert?";
            // 
            // btnSenderMailSettings
            // 
            this.btnSenderMailSettings.Location = new System.Drawing.Point(383, 338);
            this.btnSenderMailSettings.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.btnSenderMailSettings.Name = "btnSenderMailSettings";
            this.btnSenderMailSettings.Size = new System.Drawing.Size(124, 25);
            this.btnSenderMailSettings.TabIndex = 25;
            this.btnSenderMailSettings.Text = "Sender Mail Settings ";
            this.btnSenderMailSettings.Click += new System.EventHandler(this.btnSenderMailSettings_Click);
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(519, 338);
            this.btn_OK.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 25);
            this.btn_OK.TabIndex = 4;
            this.btn_OK.Text = "&OK";
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(606, 338);
            this.btn_Cancel.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 25);
            this.btn_Cancel.TabIndex = 5;
            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // frmAlertManagerDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(690, 371);
            this.Controls.Add(this.pnlBody);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAlertManagerDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Alert Manager Setup";
            this.Load += new System.EventHandler(this.frmAlertManagerDlg_Load);
            this.pnlBody.ResumeLayout(false);
            this.tabAlertManager.ResumeLayout(false);
            this.tbpTimesheets.ResumeLayout(false);
            this.panel11.ResumeLayout(false);
            this.panel11.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToTimesheets.Properties)).EndInit();
            this.panel6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_Timesheet.Properties)).EndInit();
            this.groupBox15.ResumeLayout(false);
            this.groupBox15.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetStaffMember.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetByEMailStaff.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetBySMSStaff.Properties)).EndInit();
            this.groupBox5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetStaffMembersManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetByEMailManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetBySMSManager.Properties)).EndInit();
            this.groupBox4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetStaffMembersPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetByEMailPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_TimesheetBySMSPartner.Properties)).EndInit();
            this.tbpDiary.ResumeLayout(false);
            this.panel12.ResumeLayout(false);
            this.panel12.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToDiary.Properties)).EndInit();
            this.panel7.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_Diary.Properties)).EndInit();
            this.groupBox16.ResumeLayout(false);
            this.groupBox16.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryStaffMember.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryByEMailStaff.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryBySMSStaff.Properties)).EndInit();
            this.groupBox8.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryStaffMembersManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryByEMailManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryBySMSManager.Properties)).EndInit();
            this.groupBox7.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryStaffMembersPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryByEMailPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DiaryBySMSPartner.Properties)).EndInit();
            this.tbpDeadlines.ResumeLayout(false);
            this.panel13.ResumeLayout(false);
            this.panel13.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToDeadlines.Properties)).EndInit();
            this.panel8.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_Deadlines.Properties)).EndInit();
            this.groupBox17.ResumeLayout(false);
            this.groupBox17.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesStaffMember.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesByEMailStaff.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesBySMSStaff.Properties)).EndInit();
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlineStaffMembersManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesByEMailManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesBySMSManager.Properties)).EndInit();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesStaffMembersPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesByEMailPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_DeadlinesBySMSPartner.Properties)).EndInit();
            this.tbpClientFeesBudget.ResumeLayout(false);
            this.panel14.ResumeLayout(false);
            this.panel14.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToClientFeesBudget.Properties)).EndInit();
            this.panel9.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFees.Properties)).EndInit();
            this.groupBox18.ResumeLayout(false);
            this.groupBox18.PerformLayout();
            this.groupBox12.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesStaffMember.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesByEMailStaff.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesBySMSStaff.Properties)).EndInit();
            this.groupBox11.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesStaffMembersManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesByEMailManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesBySMSManager.Properties)).EndInit();
            this.groupBox10.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesStaffMembersPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesByEMailPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientFeesBySMSPartner.Properties)).EndInit();
            this.tbpClientWIPBudget.ResumeLayout(false);
            this.panel15.ResumeLayout(false);
            this.panel15.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToClientWIPBudget.Properties)).EndInit();
            this.panel10.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIP.Properties)).EndInit();
            this.groupBox19.ResumeLayout(false);
            this.groupBox19.PerformLayout();
            this.groupBox20.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPStaffMember.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPByEMailStaff.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPBySMSStaff.Properties)).EndInit();
            this.groupBox14.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPStaffMembersManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPByEMailManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPBySMSManager.Properties)).EndInit();
            this.groupBox13.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPStaffMembersPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPByEMailPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_ClientWIPBySMSPartner.Properties)).EndInit();
            this.tbpJobFeesBuget.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToJobFeesBudget.Properties)).EndInit();
            this.panel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFees.Properties)).EndInit();
            this.groupBox33.ResumeLayout(false);
            this.groupBox33.PerformLayout();
            this.groupBox34.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesStaffMember.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesByEMailStaff.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesBySMSStaff.Properties)).EndInit();
            this.groupBox35.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesStaffMembersManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesByEMailManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesBySMSManager.Properties)).EndInit();
            this.groupBox36.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesStaffMembersPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesByEMailPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobFeesBySMSPartner.Properties)).EndInit();
            this.tbpJobWIPBudget.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToJobWIPBudget.Properties)).EndInit();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIP.Properties)).EndInit();
            this.groupBox29.ResumeLayout(false);
            this.groupBox29.PerformLayout();
            this.groupBox30.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPStaffMember.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPByEMailStaff.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPBySMSStaff.Properties)).EndInit();
            this.groupBox31.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPStaffMembersManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPByEMailManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPBySMSManager.Properties)).EndInit();
            this.groupBox32.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPStaffMembersPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPByEMailPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_JobWIPBySMSPartner.Properties)).EndInit();
            this.tbpQuotes.ResumeLayout(false);
            this.panel17.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_Quotes.Properties)).EndInit();
            this.groupBox21.ResumeLayout(false);
            this.groupBox21.PerformLayout();
            this.groupBox22.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuoteStaffMembers.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesByEMailStaff.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesBySMSStaff.Properties)).EndInit();
            this.groupBox23.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuoteStaffMembersManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesByEMailManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesBySMSManager.Properties)).EndInit();
            this.groupBox24.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuoteStaffMembersPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesByEMailPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_QuotesBySMSPartner.Properties)).EndInit();
            this.panel16.ResumeLayout(false);
            this.panel16.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToQuotes.Properties)).EndInit();
            this.tbpCreditControl.ResumeLayout(false);
            this.panel19.ResumeLayout(false);
            this.panel19.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmailSendToCC.Properties)).EndInit();
            this.panel20.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_CreditControl.Properties)).EndInit();
            this.groupBox25.ResumeLayout(false);
            this.groupBox25.PerformLayout();
            this.groupBox26.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCStaffMembers.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCByEMailStaff.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCBySMSStaff.Properties)).EndInit();
            this.groupBox27.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCStaffMembersManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCByEMailManager.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCBySMSManager.Properties)).EndInit();
            this.groupBox28.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCStaffMembersPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCByEMailPartner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chk_CCBySMSPartner.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}

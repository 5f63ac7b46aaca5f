/*
 * Sends work-in-progress budget alerts to the partners and managers of jobs, and defines the tray
 * form's dispose and designer layout. FetchJobWIPData loads every job with its client name, groups
 * the jobs by partner and by manager, and for each person calls ConstructJobWIPData to build the
 * email and SMS text for jobs whose WIP balance exceeds their WIP budget. It then sends that text
 * through SendMail and SendMessage. Both methods share the form's objConnection and the
 * GetContactDetails lookup. The designer layout starts the form minimized and hidden from the
 * taskbar, with RemTimer firing RemTimer_Tick every 60000 ms.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Net.Mail;
using System.Collections;
using System.Xml.Xsl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace AlertManager
{
	public partial class frmMain : System.Windows.Forms.Form
	{
        /// <summary>
        /// Each "Yes" flag switches on one recipient group or channel; any other value leaves it
        /// off.
        /// </summary>
        private void FetchJobWIPData(string strPartner,string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dtJob = new DataTable();
            String sSQLSelect = "Select J.ID,J.Name,J.PartnerID,J.ManagerID,N.Name as ClientName from Job J inner join Client C on J.ClientID=C.ID ";
            sSQLSelect += " left Join Name N on N.ID=C.NameID ";
            SqlCommand cmdJob = new SqlCommand(sSQLSelect, objConnection);
            SqlDataAdapter daJob = new SqlDataAdapter(cmdJob);
            try
            {
                // Calling Open on a connection that is already open throws, so any earlier open
                // state is closed first.
                if (objConnection.State == ConnectionState.Open)
                    objConnection.Close();
                objConnection.Open();
                daJob.Fill(dtJob);
            }
            catch 
            {
                // A failed query leaves dtJob empty, so the method sends nothing after this.
                Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

            // Runs whether or not the fill succeeded, so the shared connection is released on both
            // paths.
            objConnection.Close();
            cmdJob.Dispose();
            if (dtJob.Rows.Count > 0)
            {
                // These lists hold distinct recipient IDs, so each partner or manager gets one
                // combined alert rather than one per job.
                ArrayList Partners = new ArrayList();
                ArrayList Managers = new ArrayList();
                int Allpartners = 0;
                int Partner = 0;
                int Manager = 0;
                foreach (DataRow dRow in dtJob.Rows)
                {
                    if (strPartner == "Yes")
                    {
                        Partner = Convert.ToInt32(dRow["PartnerID"]);
                        if (!Partners.Contains(Partner))
                        {
                            // Zero or negative IDs mean no one is assigned and are skipped.
                            if (Partner > 0)
                                Partners.Add(Partner);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        Manager = Convert.ToInt32(dRow["ManagerID"]);
                        if (!Managers.Contains(Manager))
                        {
                            if (Manager > 0)
                                Managers.Add(Manager);
                        }
                    }
                }
                int pRowsCount = dtJob.Select("PartnerID = " + Partner).Length;
                int mRowsCount = dtJob.Select("ManagerID = " + Manager).Length;

                foreach (object obj in Partners)
                {
                    object objPartner = obj;
                    DataTable dtJobPartner = new DataTable();
                    // Copies only this partner's jobs, which sets the row count that chooses
                    // between the single and multiple message formats.
                    DataRow[] dRows = dtJob.Select("PartnerID = " + objPartner);
                    // CopyToDataTable throws on an empty row set, so the empty table is kept in
                    // that case.
                    if (dRows.Length > 0)
                    {
                        dtJobPartner = dRows.CopyToDataTable<DataRow>();
                    }
                    string strEmailSub = "";
                    string strEmailBody = "";
                    string strSMSBody = "";
                    string strContactPhone = "";
                    string strContactEmail = "";
                    string strContactName = "";
                    GetContactDetails(Convert.ToInt32(objPartner), ref strContactPhone, ref strContactEmail, ref strContactName);
                    int intRecCount = dtJobPartner.Rows.Count;

                    // Passing "" for the manager and staff flags makes ConstructJobWIPData build
                    // only the partner's text in this loop.
                    ConstructJobWIPData(dtJobPartner, strPartner, "", "", ByEmail, BySMS, intRecCount, ref strEmailSub, ref strEmailBody, ref strSMSBody);
                    // intRecCount counts all of the partner's jobs, not only those over budget.
                    // For example, a partner with 3 jobs, 1 over budget, gets the multiple format
                    // with a greeting and an AccountName sign-off. A partner with 1 job gets the
                    // single-job body sent as built.
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strContactName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strContactEmail, strEmailBody, strContactName, strEmailSub, "Partner", "JobWIPBudget");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(strContactEmail, strEmailBody, strContactName, strEmailSub, "Partner", "JobWIPBudget");

                    // The SMS text is empty when BySMS is off, the phone is blank, or no job is
                    // over budget, so nothing is sent.
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strContactPhone, strSMSBody, "Partner", strContactName);
                    }

                }
                // Mirrors the partner loop, but fills only the manager slot so that only manager
                // text is built.
                foreach (object obj in Managers)
                {
                    object objManager = obj;
                    DataTable dtJobManager = new DataTable();
                    DataRow[] dRows = dtJob.Select("ManagerID = " + objManager);
                    if (dRows.Length > 0)
                    {
                        dtJobManager = dRows.CopyToDataTable<DataRow>();
                    }
                    string strEmailSub = "";
                    string strEmailBody = "";
                    string strSMSBody = "";
                    string strContactPhone = "";
                    string strContactEmail = "";
                    string strContactName = "";
                    GetContactDetails(Convert.ToInt32(objManager), ref strContactPhone, ref strContactEmail, ref strContactName);
                    int intRecCount = dtJobManager.Rows.Count;
                    ConstructJobWIPData(dtJobManager, "", strManager, "", ByEmail, BySMS, intRecCount, ref strEmailSub, ref strEmailBody, ref strSMSBody);
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strContactName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strContactEmail, strEmailBody, strContactName, strEmailSub, "Manager", "JobWIPBudget");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(strContactEmail, strEmailBody, strContactName, strEmailSub, "Manager", "JobWIPBudget");

                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strContactPhone, strSMSBody, "Manager", strContactName);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one section per over-budget job in dtJob to strEmailBody and strSMSBody. The
        /// flags choose the recipient role and the channels, and intRecCount chooses the multiple
        /// or single email format. strSub is passed on for the email builders to set.
        /// </summary>
        private void ConstructJobWIPData(DataTable dtJob,string strPartner,string strManager,string strStaff,
            string ByEmail,string BySMS,int intRecCount,ref string strSub,ref string strEmailBody,ref string strSMSBody)
        {
            foreach (DataRow dRow in dtJob.Rows)
            {
                RelateFunctions.WriteToLogFile("Construct Job WIP data started");
                int JobID = Convert.ToInt32(dRow.Field<int>("ID"));
                // The balance and budget are read per job by ID through RelateFunctions rather
                // than taken from the fetched row.
                double dblWIPBalance = RelateFunctions.GetDouble("Job", "WIPBalance",JobID);
                double dblWIPBudget = RelateFunctions.GetDouble("Job", "WIPBudget", JobID);
                string strJobName = Convert.ToString(dRow.Field<string>("Name"));
                string strCName = Convert.ToString(dRow.Field<string>("ClientName"));
                double dblVarianceAmt = 0;
                int intPID = 0;
                int intMID = 0;
                // A zero budget means no budget has been set, so the job is skipped. The end-log
                // line is also not written for it.
                if (dblWIPBudget == 0)
                { }
                else
                {
                    // Example: balance 1500 and budget 1000 give a variance of 500 and an alert.
                    // Balance 800 and budget 1000 leave 0 and no alert. A non-positive balance
                    // never alerts.
                    if (dblWIPBalance > dblWIPBudget && dblWIPBalance > 0)
                    {
                        dblVarianceAmt = dblWIPBalance - dblWIPBudget;
                    }
                    if (dblVarianceAmt > 0)
                    {
                        string strPartnerPhone = "";
                        string strPartnerEmail = "";
                        string strPartnerName = "";
                        string strManagerPhone = "";
                        string strManagerEmail = "";
                        string strManagerName = "";

                        intPID = Convert.ToInt32(dRow.Field<int>("PartnerID"));
                        intMID = Convert.ToInt32(dRow.Field<int>("ManagerID"));

                        // Contacts are looked up again per job. A non-positive ID leaves that
                        // role's phone and email blank, so its sections are skipped below.
                        if (intMID > 0)
                        {
                            GetContactDetails(intMID, ref strManagerPhone, ref strManagerEmail, ref strManagerName);
                        }
                        if (intPID > 0)
                        {
                            GetContactDetails(intPID, ref strPartnerPhone, ref strPartnerEmail, ref strPartnerName);
                        }
                        // A section is added only when the role's flag is "Yes" and the contact
                        // has a non-blank email. With one role flagged per call, at most one of
                        // these two branches applies.
                        if (ByEmail == "Yes")
                        {
                            if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                            {
                                if (intRecCount > 1)
                                    strEmailBody += ConstructJobFeesWIPEmailBodyMultiple("WIP", strJobName, strPartnerName, dblWIPBudget, dblWIPBalance, strCName, ref strSub);
                                else
                                    strEmailBody += ConstructJobFeesWIPEmailBody("WIP", strJobName, strPartnerName, dblWIPBudget, dblWIPBalance, strCName, ref strSub);
                            }
                            if (strManagerEmail.Trim() != "" && strManager == "Yes")
                            {
                                if (intRecCount > 1)
                                    strEmailBody += ConstructJobFeesWIPEmailBodyMultiple("WIP", strJobName, strManagerName, dblWIPBudget, dblWIPBalance, strCName, ref strSub);
                                else
                                    strEmailBody += ConstructJobFeesWIPEmailBody("WIP", strJobName, strManagerName, dblWIPBudget, dblWIPBalance, strCName, ref strSub);
                            }
                        }
                        // SMS sections always use the single-job builder, whatever intRecCount is.
                        if (BySMS == "Yes")
                        {
                            if (strPartnerPhone.Trim() != "" && strPartner == "Yes")
                            {
                                strSMSBody += ConstructJobFeesWIPSMSBody("WIP", strJobName, strPartnerName,dblWIPBudget,dblWIPBalance,strCName);
                            }
                            if (strManagerPhone.Trim() != "" && strManager == "Yes")
                            {
                                strSMSBody += ConstructJobFeesWIPSMSBody("WIP", strJobName, strManagerName,dblWIPBudget,dblWIPBalance,strCName);
                            }
                        }
                    }
                    RelateFunctions.WriteToLogFile("Construct Job WIP data ended");
                }
            }
        }
        
        /// <summary>
        /// Returns true when the MailAddress constructor accepts the string. It returns false when
        /// the constructor throws, which happens for null, empty or badly formed input.
        /// </summary>
        public bool IsValidEmailID(string emailaddress)
        {

            try
            {
                System.Net.Mail.MailAddress m = new
                    System.Net.Mail.MailAddress(emailaddress);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        #region Dispose
        /// <summary>
        /// Disposes the designer's component container, which owns the notify icon and timer, only
        /// when called from Dispose() and not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion      

        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.pnl_Body = new System.Windows.Forms.Panel();
            this.btn_AlertManagerSettings = new System.Windows.Forms.Button();
            this.lbl_Database = new System.Windows.Forms.Label();
            this.lbl_Server = new System.Windows.Forms.Label();
            this.txt_Database = new System.Windows.Forms.TextBox();
            this.txt_Server = new System.Windows.Forms.TextBox();
            this.btn_ChangeDatabase = new System.Windows.Forms.Button();
            this.btn_Shutdown = new System.Windows.Forms.Button();
            this.pnl_Message = new System.Windows.Forms.Panel();
            this.red_action = new System.Windows.Forms.RichTextBox();
            this.btn_OK = new System.Windows.Forms.Button();
            this.m_notifyicon = new System.Windows.Forms.NotifyIcon(this.components);
            this.pbrMail = new System.Windows.Forms.ProgressBar();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.sbarpnlElapsedTime = new System.Windows.Forms.StatusBar();
            this.RemTimer = new System.Windows.Forms.Timer(this.components);
            this.pnl_Bottom = new System.Windows.Forms.Panel();
            this.pnl_Body.SuspendLayout();
            this.pnl_Message.SuspendLayout();
            this.pnl_Bottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnl_Body
            // 
            this.pnl_Body.Controls.Add(this.btn_AlertManagerSettings);
            this.pnl_Body.Controls.Add(this.lbl_Database);
            this.pnl_Body.Controls.Add(this.lbl_Server);
            this.pnl_Body.Controls.Add(this.txt_Database);
            this.pnl_Body.Controls.Add(this.txt_Server);
            this.pnl_Body.Controls.Add(this.btn_ChangeDatabase);
            this.pnl_Body.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Body.Location = new System.Drawing.Point(0, 0);
            this.pnl_Body.Name = "pnl_Body";
            this.pnl_Body.Size = new System.Drawing.Size(432, 71);
            this.pnl_Body.TabIndex = 53;
            // 
            // btn_AlertManagerSettings
            // 
            this.btn_AlertManagerSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btn_AlertManagerSettings.Location = new System.Drawing.Point(300, 30);
            this.btn_AlertManagerSettings.Name = "btn_AlertManagerSettings";
            this.btn_AlertManagerSettings.Size = new System.Drawing.Size(124, 21);
            this.btn_AlertManagerSettings.TabIndex = 53;
            this.btn_AlertManagerSettings.Text = "Alert Manager Settings";
            this.btn_AlertManagerSettings.Click += new System.EventHandler(this.btn_AlertManagerSettings_Click);
            // 
            // lbl_Database
            // 
            this.lbl_Database.AutoSize = true;
            this.lbl_Database.Location = new System.Drawing.Point(10, 32);
            this.lbl_Database.Name = "lbl_Database";
            this.lbl_Database.Size = new System.Drawing.Size(53, 13);
            this.lbl_Database.TabIndex = 62;
            this.lbl_Database.Text = "Database";
            // 
            // lbl_Server
            // 
            this.lbl_Server.AutoSize = true;
            this.lbl_Server.Location = new System.Drawing.Point(10, 7);
            this.lbl_Server.Name = "lbl_Server";
            this.lbl_Server.Size = new System.Drawing.Size(38, 13);
            this.lbl_Server.TabIndex = 61;
            this.lbl_Server.Text = "Server";
            // 
            // txt_Database
            // 
            this.txt_Database.Location = new System.Drawing.Point(90, 30);
            this.txt_Database.MaxLength = 0;
            this.txt_Database.Name = "txt_Database";
            this.txt_Database.ReadOnly = true;
            this.txt_Database.Size = new System.Drawing.Size(198, 20);
            this.txt_Database.TabIndex = 51;
            this.txt_Database.TabStop = false;
            // 
            // txt_Server
            // 
            this.txt_Server.Location = new System.Drawing.Point(90, 5);
            this.txt_Server.MaxLength = 0;
            this.txt_Server.Name = "txt_Server";
            this.txt_Server.ReadOnly = true;
            this.txt_Server.Size = new System.Drawing.Size(198, 20);
            this.txt_Server.TabIndex = 50;
            this.txt_Server.TabStop = false;
            // 
            // btn_ChangeDatabase
            // 
            this.btn_ChangeDatabase.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btn_ChangeDatabase.Location = new System.Drawing.Point(300, 5);
            this.btn_ChangeDatabase.Name = "btn_ChangeDatabase";
            this.btn_ChangeDatabase.Size = new System.Drawing.Size(124, 21);
            this.btn_ChangeDatabase.TabIndex = 52;
            this.btn_ChangeDatabase.Text = "Change &Database";
            this.btn_ChangeDatabase.Click += new System.EventHandler(this.btn_ChangeDatabase_Click);
            // 
            // btn_Shutdown
            // 
            this.btn_Shutdown.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btn_Shutdown.Location = new System.Drawing.Point(9, 20);
            this.btn_Shutdown.Name = "btn_Shutdown";
            this.btn_Shutdown.Size = new System.Drawing.Size(75, 25);
            this.btn_Shutdown.TabIndex = 19;
            this.btn_Shutdown.Text = "&Shutdown";
            this.btn_Shutdown.Click += new System.EventHandler(this.btn_Shutdown_Click);
            // 
            // pnl_Message
            // 
            this.pnl_Message.Controls.Add(this.red_action);
            this.pnl_Message.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Message.Location = new System.Drawing.Point(0, 0);
            this.pnl_Message.Name = "pnl_Message";
            this.pnl_Message.Size = new System.Drawing.Size(432, 71);
            this.pnl_Message.TabIndex = 55;
            // 
            // red_action
            // 
            this.red_action.AcceptsTab = true;
            this.red_action.BackColor = System.Drawing.Color.White;
            this.red_action.Dock = System.Windows.Forms.DockStyle.Fill;
            this.red_action.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.red_action.Location = new System.Drawing.Point(0, 0);
            this.red_action.Name = "red_action";
            this.red_action.ReadOnly = true;
            this.red_action.Size = new System.Drawing.Size(432, 71);
            this.red_action.TabIndex = 10;
            this.red_action.Text = "";
            this.red_action.WordWrap = false;
            // 
            // btn_OK
            // 
            this.btn_OK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btn_OK.Location = new System.Drawing.Point(288, 20);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(65, 25);
            this.btn_OK.TabIndex = 16;
            this.btn_OK.Text = "&OK";
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // m_notifyicon
            // 
            this.m_notifyicon.Icon = ((System.Drawing.Icon)(resources.GetObject("m_notifyicon.Icon")));
            this.m_notifyicon.Text = "DRIVE Alert Manager";
            this.m_notifyicon.Visible = true;
            // 
            // pbrMail
            // 
            this.pbrMail.Dock = System.Windows.Forms.DockStyle.Top;
            this.pbrMail.Location = new System.Drawing.Point(0, 0);
            this.pbrMail.Name = "pbrMail";
            this.pbrMail.Size = new System.Drawing.Size(432, 15);
            this.pbrMail.TabIndex = 15;
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btn_Cancel.Location = new System.Drawing.Point(358, 20);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(65, 25);
            this.btn_Cancel.TabIndex = 17;
            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // sbarpnlElapsedTime
            // 
            this.sbarpnlElapsedTime.Location = new System.Drawing.Point(0, 50);
            this.sbarpnlElapsedTime.Name = "sbarpnlElapsedTime";
            this.sbarpnlElapsedTime.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.sbarpnlElapsedTime.Size = new System.Drawing.Size(432, 22);
            this.sbarpnlElapsedTime.TabIndex = 20;
            // 
            // RemTimer
            // 
            this.RemTimer.Enabled = true;
            this.RemTimer.Interval = 60000;
            this.RemTimer.Tick += new System.EventHandler(this.RemTimer_Tick);
            // 
            // pnl_Bottom
            // 
            this.pnl_Bottom.Controls.Add(this.sbarpnlElapsedTime);
            this.pnl_Bottom.Controls.Add(this.btn_Cancel);
            this.pnl_Bottom.Controls.Add(this.pbrMail);
            this.pnl_Bottom.Controls.Add(this.btn_OK);
            this.pnl_Bottom.Controls.Add(this.btn_Shutdown);
            this.pnl_Bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnl_Bottom.Location = new System.Drawing.Point(0, 71);
            this.pnl_Bottom.Name = "pnl_Bottom";
            this.pnl_Bottom.Size = new System.Drawing.Size(432, 72);
            this.pnl_Bottom.TabIndex = 54;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(432, 143);
            this.Controls.Add(this.pnl_Body);
            this.Controls.Add(this.pnl_Message);
            this.Controls.Add(this.pnl_Bottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMain";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Alert Manager";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.pnl_Body.ResumeLayout(false);
            this.pnl_Body.PerformLayout();
            this.pnl_Message.ResumeLayout(false);
            this.pnl_Bottom.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}

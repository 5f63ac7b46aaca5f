using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;

using Quiksoft.EasyMail.Parse;

namespace AlertManager
{
    public partial class frmMain : System.Windows.Forms.Form
    {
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
            this.pnl_Bottom = new System.Windows.Forms.Panel();
            this.sbarpnlElapsedTime = new System.Windows.Forms.StatusBar();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.pbrMail = new System.Windows.Forms.ProgressBar();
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
            this.RemTimer = new System.Windows.Forms.Timer(this.components);
            this.pnl_Body.SuspendLayout();
            this.pnl_Bottom.SuspendLayout();
            this.pnl_Message.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnl_Body
            // 
            this.pnl_Body.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnl_Body.BackColor = System.Drawing.SystemColors.Control;
            this.pnl_Body.Controls.Add(this.pnl_Bottom);
            this.pnl_Body.Controls.Add(this.btn_AlertManagerSettings);
            this.pnl_Body.Controls.Add(this.lbl_Database);
            this.pnl_Body.Controls.Add(this.lbl_Server);
            this.pnl_Body.Controls.Add(this.txt_Database);
            this.pnl_Body.Controls.Add(this.txt_Server);
            this.pnl_Body.Controls.Add(this.btn_ChangeDatabase);
            this.pnl_Body.Controls.Add(this.btn_Shutdown);
            this.pnl_Body.Controls.Add(this.pnl_Message);
            this.pnl_Body.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Body.DockPadding.Bottom = 15;
            this.pnl_Body.DockPadding.Left = 15;
            this.pnl_Body.DockPadding.Right = 15;
            this.pnl_Body.DockPadding.Top = 15;
            this.pnl_Body.Location = new System.Drawing.Point(0, 0);
            this.pnl_Body.Name = "pnl_Body";
            this.pnl_Body.Size = new System.Drawing.Size(472, 366);
            this.pnl_Body.TabIndex = 30;
            // 
            // pnl_Bottom
            // 
            this.pnl_Bottom.BackColor = System.Drawing.SystemColors.Control;
            this.pnl_Bottom.Controls.Add(this.sbarpnlElapsedTime);
            this.pnl_Bottom.Controls.Add(this.btn_Cancel);
            this.pnl_Bottom.Controls.Add(this.pbrMail);
            this.pnl_Bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnl_Bottom.Location = new System.Drawing.Point(15, 262);
            this.pnl_Bottom.Name = "pnl_Bottom";
            this.pnl_Bottom.Size = new System.Drawing.Size(442, 89);
            this.pnl_Bottom.TabIndex = 30;
            // 
            // sbarpnlElapsedTime
            // 
            this.sbarpnlElapsedTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.sbarpnlElapsedTime.Location = new System.Drawing.Point(0, 59);
            this.sbarpnlElapsedTime.Name = "sbarpnlElapsedTime";
            this.sbarpnlElapsedTime.ShowPanels = true;
            this.sbarpnlElapsedTime.Size = new System.Drawing.Size(442, 30);
            this.sbarpnlElapsedTime.SizingGrip = false;
            this.sbarpnlElapsedTime.TabIndex = 3;
            this.sbarpnlElapsedTime.Text = "Ready................";
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Cancel.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Cancel.Enabled = false;
            this.btn_Cancel.Image = ((System.Drawing.Image)(resources.GetObject("btn_Cancel.Image")));
            this.btn_Cancel.Location = new System.Drawing.Point(344, 0);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(56, 24);
            this.btn_Cancel.TabIndex = 1;
            this.btn_Cancel.Text = "Ca&ncel";
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // pbrMail
            // 
            this.pbrMail.Dock = System.Windows.Forms.DockStyle.Top;
            this.pbrMail.Location = new System.Drawing.Point(0, 16);
            this.pbrMail.Name = "pbrMail";
            this.pbrMail.Size = new System.Drawing.Size(442, 24);
            this.pbrMail.Step = 1;
            this.pbrMail.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // btn_AlertManagerSettings
            // 
            this.btn_AlertManagerSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_AlertManagerSettings.BackColor = System.Drawing.SystemColors.Control;
            this.btn_AlertManagerSettings.Image = ((System.Drawing.Image)(resources.GetObject("btn_AlertManagerSettings.Image")));
            this.btn_AlertManagerSettings.Location = new System.Drawing.Point(15, 351);
            this.btn_AlertManagerSettings.Name = "btn_AlertManagerSettings";
            this.btn_AlertManagerSettings.Size = new System.Drawing.Size(208, 24);
            this.btn_AlertManagerSettings.TabIndex = 25;
            this.btn_AlertManagerSettings.Text = "Alert Manager Settings";
            this.btn_AlertManagerSettings.Click += new System.EventHandler(this.btn_AlertManagerSettings_Click);
            // 
            // lbl_Database
            // 
            this.lbl_Database.Location = new System.Drawing.Point(15, 196);
            this.lbl_Database.Name = "lbl_Database";
            this.lbl_Database.Size = new System.Drawing.Size(64, 13);
            this.lbl_Database.TabIndex = 24;
            this.lbl_Database.Text = "Database :";
            // 
            // lbl_Server
            // 
            this.lbl_Server.Location = new System.Drawing.Point(15, 168);
            this.lbl_Server.Name = "lbl_Server";
            this.lbl_Server.Size = new System.Drawing.Size(64, 13);
            this.lbl_Server.TabIndex = 23;
            this.lbl_Server.Text = "Server :";
            // 
            // txt_Database
            // 
            this.txt_Database.Enabled = false;
            this.txt_Database.Location = new System.Drawing.Point(80, 192);
            this.txt_Database.Name = "txt_Database";
            this.txt_Database.Size = new System.Drawing.Size(383, 20);
            this.txt_Database.TabIndex = 22;
            this.txt_Database.Text = "";
            // 
            // txt_Server
            // 
            this.txt_Server.Enabled = false;
            this.txt_Server.Location = new System.Drawing.Point(80, 168);
            this.txt_Server.Name = "txt_Server";
            this.txt_Server.Size = new System.Drawing.Size(383, 20);
            this.txt_Server.TabIndex = 21;
            this.txt_Server.Text = "";
            // 
            // btn_ChangeDatabase
            // 
            this.btn_ChangeDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_ChangeDatabase.BackColor = System.Drawing.SystemColors.Control;
            this.btn_ChangeDatabase.Image = ((System.Drawing.Image)(resources.GetObject("btn_ChangeDatabase.Image")));
            this.btn_ChangeDatabase.Location = new System.Drawing.Point(244, 352);
            this.btn_ChangeDatabase.Name = "btn_ChangeDatabase";
            this.btn_ChangeDatabase.Size = new System.Drawing.Size(144, 24);
            this.btn_ChangeDatabase.TabIndex = 20;
            this.btn_ChangeDatabase.Text = "Change Database";
            this.btn_ChangeDatabase.Click += new System.EventHandler(this.btn_ChangeDatabase_Click);
            // 
            // btn_Shutdown
            // 
            this.btn_Shutdown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Shutdown.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Shutdown.Image = ((System.Drawing.Image)(resources.GetObject("btn_Shutdown.Image")));
            this.btn_Shutdown.Location = new System.Drawing.Point(394, 352);
            this.btn_Shutdown.Name = "btn_Shutdown";
            this.btn_Shutdown.Size = new System.Drawing.Size(64, 24);
            this.btn_Shutdown.TabIndex = 19;
            this.btn_Shutdown.Text = "&Close";
            this.btn_Shutdown.Click += new System.EventHandler(this.btn_Shutdown_Click);
            // 
            // pnl_Message
            // 
            this.pnl_Message.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnl_Message.BackColor = System.Drawing.Color.White;
            this.pnl_Message.Controls.Add(this.red_action);
            this.pnl_Message.Controls.Add(this.btn_OK);
            this.pnl_Message.Location = new System.Drawing.Point(15, 15);
            this.pnl_Message.Name = "pnl_Message";
            this.pnl_Message.Size = new System.Drawing.Size(442, 136);
            this.pnl_Message.TabIndex = 28;
            // 
            // red_action
            // 
            this.red_action.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.red_action.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.red_action.Location = new System.Drawing.Point(16, 8);
            this.red_action.Name = "red_action";
            this.red_action.Size = new System.Drawing.Size(402, 112);
            this.red_action.TabIndex = 1;
            this.red_action.Text = "";
            this.red_action.TextChanged += new System.EventHandler(this.red_action_TextChanged);
            this.red_action.MouseUp += new System.Windows.Forms.MouseEventHandler(this.red_action_MouseUp);
            this.red_action.MouseMove += new System.Windows.Forms.MouseEventHandler(this.red_action_MouseMove);
            this.red_action.CursorChanged += new System.EventHandler(this.red_action_CursorChanged);
            // 
            // btn_OK
            // 
            this.btn_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_OK.BackColor = System.Drawing.SystemColors.Control;
            this.btn_OK.Image = ((System.Drawing.Image)(resources.GetObject("btn_OK.Image")));
            this.btn_OK.Location = new System.Drawing.Point(385, 72);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(48, 24);
            this.btn_OK.TabIndex = 18;
            this.btn_OK.Text = "OK";
            this.btn_OK.Visible = false;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // m_notifyicon
            // 
            this.m_notifyicon.Icon = ((System.Drawing.Icon)(resources.GetObject("m_notifyicon.Icon")));
            this.m_notifyicon.Text = "DiaryAlert";
            // 
            // RemTimer
            // 
            this.RemTimer.Interval = 60000;
            this.RemTimer.Tick += new System.EventHandler(this.RemTimer_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(472, 366);
            this.Controls.Add(this.pnl_Body);
            this.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(500, 50);
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Alert";
            this.Activated += new System.EventHandler(this.frmMain_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.pnl_Body.ResumeLayout(false);
            this.pnl_Bottom.ResumeLayout(false);
            this.pnl_Message.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}

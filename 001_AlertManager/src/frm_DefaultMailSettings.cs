using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlertManager
{
    /// <summary>
    /// The sender account that Alert Manager mails from: the MailSettings row of staff 0 (the
    /// practice itself). It loads that row, if any, and saves what is entered; ConnectSmtp reads
    /// the same row.
    /// </summary>
    public class frm_DefaultMailSettings : Form
    {
        public const int intSenderStaffID = 0;

        private VelroZo.MailSettings objMailSettings = new VelroZo.MailSettings();
        private TextBox txt_AccountName;
        private TextBox txt_EMail;
        private TextBox txt_SMTPServer;
        private NumericUpDown nud_SMTPPort;
        private CheckBox chk_Authenticate;
        private TextBox txt_SMTPUserName;
        private TextBox txt_SMTPPassword;
        private CheckBox chk_SSL;
        private Button btn_OK;
        private Button btn_Cancel;

        public frm_DefaultMailSettings()
        {
            Text = "Default Mail Settings";
            Name = "frm_DefaultMailSettings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 268);

            txt_AccountName = AddText("Sender Name", 0);
            txt_EMail = AddText("Sender E-Mail", 1);
            txt_SMTPServer = AddText("SMTP Server", 2);
            Controls.Add(new Label { Text = "SMTP Port", Location = new Point(10, 13 + 3 * 28), Size = new Size(110, 16) });
            nud_SMTPPort = new NumericUpDown { Location = new Point(120, 10 + 3 * 28), Size = new Size(80, 20), Minimum = 1, Maximum = 65535, Value = 25 };
            Controls.Add(nud_SMTPPort);
            chk_Authenticate = new CheckBox { Text = "Server needs authentication", Location = new Point(120, 10 + 4 * 28), Size = new Size(220, 20) };
            chk_Authenticate.CheckedChanged += (s, e) => { txt_SMTPUserName.Enabled = txt_SMTPPassword.Enabled = chk_Authenticate.Checked; };
            Controls.Add(chk_Authenticate);
            txt_SMTPUserName = AddText("User Name", 5);
            txt_SMTPPassword = AddText("Password", 6);
            txt_SMTPPassword.UseSystemPasswordChar = true;
            chk_SSL = new CheckBox { Text = "Use SSL", Location = new Point(120, 10 + 7 * 28), Size = new Size(120, 20) };
            Controls.Add(chk_SSL);

            btn_OK = new Button { Text = "&OK", Location = new Point(190, 236), Size = new Size(75, 25) };
            btn_OK.Click += btn_OK_Click;
            btn_Cancel = new Button { Text = "&Cancel", Location = new Point(275, 236), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            Controls.Add(btn_OK);
            Controls.Add(btn_Cancel);
            AcceptButton = btn_OK;
            CancelButton = btn_Cancel;
            Load += frm_DefaultMailSettings_Load;
        }

        private TextBox AddText(string strCaption, int intRow)
        {
            Controls.Add(new Label { Text = strCaption, Location = new Point(10, 13 + intRow * 28), Size = new Size(110, 16) });
            TextBox txt = new TextBox { Location = new Point(120, 10 + intRow * 28), Size = new Size(230, 20) };
            Controls.Add(txt);
            return txt;
        }

        private void frm_DefaultMailSettings_Load(object sender, EventArgs e)
        {
            objMailSettings.Connection = new System.Data.SqlClient.SqlConnection(RelateVariables.ConnectionString);
            objMailSettings.StaffID = intSenderStaffID;
            objMailSettings.ID = objMailSettings.GetFirstID();
            if (objMailSettings.ID > 0 && objMailSettings.FetchData())
            {
                txt_AccountName.Text = objMailSettings.AccountName;
                txt_EMail.Text = objMailSettings.Email;
                txt_SMTPServer.Text = objMailSettings.SMTPServer;
                if (objMailSettings.SMTPPort > 0) nud_SMTPPort.Value = objMailSettings.SMTPPort;
                chk_Authenticate.Checked = objMailSettings.IsAuthenticate;
                txt_SMTPUserName.Text = objMailSettings.SMTPUserName;
                txt_SMTPPassword.Text = objMailSettings.SMTPUserPassword;
                chk_SSL.Checked = objMailSettings.OutSSL == "SSL";
            }
            objMailSettings.Connection.Close();
            txt_SMTPUserName.Enabled = txt_SMTPPassword.Enabled = chk_Authenticate.Checked;
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            if (txt_EMail.Text.Trim() == "") { RelateMessage.MsgEnter("Sender E-Mail"); txt_EMail.Focus(); return; }
            if (txt_SMTPServer.Text.Trim() == "") { RelateMessage.MsgEnter("SMTP Server"); txt_SMTPServer.Focus(); return; }

            objMailSettings.StaffID = intSenderStaffID;
            objMailSettings.AccountName = txt_AccountName.Text.Trim();
            objMailSettings.Email = txt_EMail.Text.Trim();
            objMailSettings.MailServerType = "SMTP";
            objMailSettings.SMTPServer = txt_SMTPServer.Text.Trim();
            objMailSettings.SMTPPort = (short)nud_SMTPPort.Value;
            objMailSettings.IsAuthenticate = chk_Authenticate.Checked;
            objMailSettings.SMTPUserName = chk_Authenticate.Checked ? txt_SMTPUserName.Text.Trim() : "";
            objMailSettings.SMTPUserPassword = chk_Authenticate.Checked ? txt_SMTPPassword.Text : "";
            objMailSettings.OutSSL = chk_SSL.Checked ? "SSL" : "None";
            objMailSettings.IsDefault = true;

            bool blnSaved = objMailSettings.ID > 0 ? objMailSettings.UpdateData() : objMailSettings.InsertData() > 0;
            objMailSettings.Connection.Close();
            if (!blnSaved)
            {
                RelateMessage.MsgInformation("The mail settings could not be saved: " + objMailSettings.ErrorMsg);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}

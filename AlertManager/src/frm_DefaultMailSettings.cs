/*
 * Lets a user edit the practice's sender mail account and stores it as a MailSettings row. Load
 * creates a connection, looks up the first row for StaffID 0 and, when one is found and fetched,
 * fills the controls from it. OK checks the two required fields, copies every control back into
 * the same object and saves it. The dialog closes with OK only if the save succeeds; otherwise it
 * stays open and shows the error.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RelateCommon.Functions;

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

        /// <summary>
        /// Shared between Load and OK: the ID found on load decides whether OK updates or inserts,
        /// and OK reuses the connection set on load. Both handlers set StaffID from
        /// intSenderStaffID, so the lookup and the save address the same row.
        /// </summary>
        private VelroZo.MailSettings objMailSettings = new VelroZo.MailSettings();
        private Label lbl_AccountName;
        private TextBox txt_AccountName;
        private Label lbl_EMail;
        private TextBox txt_EMail;
        private Label lbl_SMTPServer;
        private TextBox txt_SMTPServer;
        private Label lbl_SMTPPort;
        private NumericUpDown nud_SMTPPort;
        private CheckBox chk_Authenticate;
        private Label lbl_SMTPUserName;
        private TextBox txt_SMTPUserName;
        private Label lbl_SMTPPassword;
        private TextBox txt_SMTPPassword;
        private CheckBox chk_SSL;
        private Button btn_OK;
        private Button btn_Cancel;

        public frm_DefaultMailSettings()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lbl_AccountName = new Label();
            this.txt_AccountName = new TextBox();
            this.lbl_EMail = new Label();
            this.txt_EMail = new TextBox();
            this.lbl_SMTPServer = new Label();
            this.txt_SMTPServer = new TextBox();
            this.lbl_SMTPPort = new Label();
            this.nud_SMTPPort = new NumericUpDown();
            this.chk_Authenticate = new CheckBox();
            this.lbl_SMTPUserName = new Label();
            this.txt_SMTPUserName = new TextBox();
            this.lbl_SMTPPassword = new Label();
            this.txt_SMTPPassword = new TextBox();
            this.chk_SSL = new CheckBox();
            this.btn_OK = new Button();
            this.btn_Cancel = new Button();
            this.SuspendLayout();

            this.lbl_AccountName.Text = "Sender Name";
            this.lbl_AccountName.Location = new Point(10, 13);
            this.lbl_AccountName.Size = new Size(110, 16);
            this.txt_AccountName.Location = new Point(120, 10);
            this.txt_AccountName.Size = new Size(230, 20);

            this.lbl_EMail.Text = "Sender E-Mail";
            this.lbl_EMail.Location = new Point(10, 41);
            this.lbl_EMail.Size = new Size(110, 16);
            this.txt_EMail.Location = new Point(120, 38);
            this.txt_EMail.Size = new Size(230, 20);

            this.lbl_SMTPServer.Text = "SMTP Server";
            this.lbl_SMTPServer.Location = new Point(10, 69);
            this.lbl_SMTPServer.Size = new Size(110, 16);
            this.txt_SMTPServer.Location = new Point(120, 66);
            this.txt_SMTPServer.Size = new Size(230, 20);

            this.lbl_SMTPPort.Text = "SMTP Port";
            this.lbl_SMTPPort.Location = new Point(10, 97);
            this.lbl_SMTPPort.Size = new Size(110, 16);
            this.nud_SMTPPort.Location = new Point(120, 94);
            this.nud_SMTPPort.Size = new Size(80, 20);
            this.nud_SMTPPort.Minimum = 1;
            this.nud_SMTPPort.Maximum = short.MaxValue;   // VelroZo's MailSettings keeps the port as a short
            this.nud_SMTPPort.Value = 25;

            this.chk_Authenticate.Text = "Server needs authentication";
            this.chk_Authenticate.Location = new Point(120, 122);
            this.chk_Authenticate.Size = new Size(220, 20);
            this.chk_Authenticate.CheckedChanged += new EventHandler(this.chk_Authenticate_CheckedChanged);

            this.lbl_SMTPUserName.Text = "User Name";
            this.lbl_SMTPUserName.Location = new Point(10, 153);
            this.lbl_SMTPUserName.Size = new Size(110, 16);
            this.txt_SMTPUserName.Location = new Point(120, 150);
            this.txt_SMTPUserName.Size = new Size(230, 20);

            this.lbl_SMTPPassword.Text = "Password";
            this.lbl_SMTPPassword.Location = new Point(10, 181);
            this.lbl_SMTPPassword.Size = new Size(110, 16);
            this.txt_SMTPPassword.Location = new Point(120, 178);
            this.txt_SMTPPassword.Size = new Size(230, 20);
            this.txt_SMTPPassword.UseSystemPasswordChar = true;

            this.chk_SSL.Text = "Use SSL";
            this.chk_SSL.Location = new Point(120, 206);
            this.chk_SSL.Size = new Size(120, 20);

            this.btn_OK.Text = "&OK";
            this.btn_OK.Location = new Point(190, 236);
            this.btn_OK.Size = new Size(75, 25);
            this.btn_OK.Click += new EventHandler(this.btn_OK_Click);

            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.Location = new Point(275, 236);
            this.btn_Cancel.Size = new Size(75, 25);
            this.btn_Cancel.DialogResult = DialogResult.Cancel;

            this.Text = "Default Mail Settings";
            this.Name = "frm_DefaultMailSettings";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(360, 268);
            this.Controls.Add(this.lbl_AccountName);
            this.Controls.Add(this.txt_AccountName);
            this.Controls.Add(this.lbl_EMail);
            this.Controls.Add(this.txt_EMail);
            this.Controls.Add(this.lbl_SMTPServer);
            this.Controls.Add(this.txt_SMTPServer);
            this.Controls.Add(this.lbl_SMTPPort);
            this.Controls.Add(this.nud_SMTPPort);
            this.Controls.Add(this.chk_Authenticate);
            this.Controls.Add(this.lbl_SMTPUserName);
            this.Controls.Add(this.txt_SMTPUserName);
            this.Controls.Add(this.lbl_SMTPPassword);
            this.Controls.Add(this.txt_SMTPPassword);
            this.Controls.Add(this.chk_SSL);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_Cancel);
            this.AcceptButton = this.btn_OK;
            this.CancelButton = this.btn_Cancel;
            this.Load += new EventHandler(this.frm_DefaultMailSettings_Load);
            this.ResumeLayout(false);
        }

        private void chk_Authenticate_CheckedChanged(object sender, EventArgs e)
        {
            txt_SMTPUserName.Enabled = txt_SMTPPassword.Enabled = chk_Authenticate.Checked;
        }

        private void frm_DefaultMailSettings_Load(object sender, EventArgs e)
        {
            objMailSettings.Connection = new System.Data.SqlClient.SqlConnection(RelateVariables.ConnectionString);
            objMailSettings.StaffID = intSenderStaffID;
            // An ID of 0 or less means there is no sender row yet. The controls keep their
            // defaults, such as port 25, and OK will insert a new row.
            objMailSettings.ID = objMailSettings.GetFirstID();
            if (objMailSettings.ID > 0 && objMailSettings.FetchData())
            {
                txt_AccountName.Text = objMailSettings.AccountName;
                txt_EMail.Text = objMailSettings.Email;
                txt_SMTPServer.Text = objMailSettings.SMTPServer;
                // A stored port of 0 or less is below the control's Minimum of 1, and
                // NumericUpDown throws on such a value, so the default is kept instead.
                if (objMailSettings.SMTPPort > 0) nud_SMTPPort.Value = objMailSettings.SMTPPort;
                chk_Authenticate.Checked = objMailSettings.IsAuthenticate;
                txt_SMTPUserName.Text = objMailSettings.SMTPUserName;
                txt_SMTPPassword.Text = objMailSettings.SMTPUserPassword;
                // Only the exact text "SSL" ticks the box; OK writes either "SSL" or "None".
                chk_SSL.Checked = objMailSettings.OutSSL == "SSL";
            }
            objMailSettings.Connection.Close();
            // Setting Checked to false on an unticked box raises no CheckedChanged, so the handler
            // alone would leave both credential boxes enabled when no row was loaded.
            txt_SMTPUserName.Enabled = txt_SMTPPassword.Enabled = chk_Authenticate.Checked;
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            // Only the sender address and the server are required; an empty sender name is saved
            // as an empty string.
            if (txt_EMail.Text.Trim() == "") { RelateMessage.MsgEnter("Sender E-Mail"); txt_EMail.Focus(); return; }
            if (txt_SMTPServer.Text.Trim() == "") { RelateMessage.MsgEnter("SMTP Server"); txt_SMTPServer.Focus(); return; }

            objMailSettings.StaffID = intSenderStaffID;
            objMailSettings.AccountName = txt_AccountName.Text.Trim();
            objMailSettings.Email = txt_EMail.Text.Trim();
            objMailSettings.MailServerType = "SMTP";
            objMailSettings.SMTPServer = txt_SMTPServer.Text.Trim();
            // This cast cannot overflow, because the control's Maximum is short.MaxValue.
            objMailSettings.SMTPPort = (short)nud_SMTPPort.Value;
            objMailSettings.IsAuthenticate = chk_Authenticate.Checked;
            // With authentication off, any typed credentials are discarded and empty strings are
            // stored.
            objMailSettings.SMTPUserName = chk_Authenticate.Checked ? txt_SMTPUserName.Text.Trim() : "";
            objMailSettings.SMTPUserPassword = chk_Authenticate.Checked ? txt_SMTPPassword.Text : "";
            objMailSettings.OutSSL = chk_SSL.Checked ? "SSL" : "None";
            objMailSettings.IsDefault = true;

            // InsertData returns a number, and only a value above 0 counts as saved.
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

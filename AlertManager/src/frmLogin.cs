/*
 * Provides the product's login dialog and a combo box of account periods. OpenConnection copies
 * the given values into the fields and opens SQL Server with the string that BuildConnectionString
 * composes from them. btnOGOK_Click needs a chosen period and retries the open when no connection
 * is open. It then publishes the connection to RelateVariables and stores the login under the
 * DRIVE settings key. The connection lives in objConnection between these calls and is handed over
 * still open.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using AlertManager;
using RelateCommon.Functions;

namespace RelateControls
{
    /// <summary>
    /// Account periods of one application: setting SelectedApplication fills the list with that
    /// application's periods, the current one first.
    /// </summary>
    public class AccountPeriodComboBox : ComboBox
    {
        private int intSelectedApplication;

        public AccountPeriodComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        public int SelectedApplication
        {
            get { return intSelectedApplication; }
            set
            {
                intSelectedApplication = value;
                Items.Clear();
                // Zero or a negative value leaves the list empty, so SelectedIndex stays -1 and
                // btnOGOK_Click refuses to finish; filling the list does not select an entry.
                if (value > 0)
                {
                    Items.Add("Current Period");
                    Items.Add("Previous Period");
                }
            }
        }
    }

    /// <summary>
    /// The product's login: it opens the database with the values it is given and, on OK, keeps
    /// the connection for the program (RelateVariables) and records the login as the product's
    /// (DRIVE) last connection settings, which frmMain falls back on while it has none of its own.
    /// </summary>
    public class frmLogin : Form
    {
        public Panel pnlSelectDB;
        public CheckBox chkRelateLogin;
        public AccountPeriodComboBox cmbAccountPeriod;
        private Label lblServer;
        private TextBox txtServer;
        private Label lblDatabase;
        private TextBox txtDatabase;
        private Label lblUserName;
        private TextBox txtUserName;
        private Label lblPassword;
        private TextBox txtPassword;
        private Label lblPeriod;
        private Button btnOGOK;
        private Button btnCancel;
        /// <summary>
        /// Set by OpenConnection and null after a failed open, which makes btnOGOK_Click try again.
        /// </summary>
        private SqlConnection objConnection;
        /// <summary>
        /// Kept only so the retry in btnOGOK_Click can pass it back; the connection string does not
        /// use it.
        /// </summary>
        private string strProvider = "";

        public frmLogin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// AcceptButton and CancelButton make Enter run btnOGOK_Click and make Escape close the
        /// dialog with Cancel, without storing anything.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlSelectDB = new Panel();
            this.lblServer = new Label();
            this.txtServer = new TextBox();
            this.lblDatabase = new Label();
            this.txtDatabase = new TextBox();
            this.lblUserName = new Label();
            this.txtUserName = new TextBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.chkRelateLogin = new CheckBox();
            this.cmbAccountPeriod = new AccountPeriodComboBox();
            this.lblPeriod = new Label();
            this.btnOGOK = new Button();
            this.btnCancel = new Button();
            this.pnlSelectDB.SuspendLayout();
            this.SuspendLayout();

            this.pnlSelectDB.Location = new Point(8, 8);
            this.pnlSelectDB.Size = new Size(304, 110);
            this.pnlSelectDB.Controls.Add(this.lblServer);
            this.pnlSelectDB.Controls.Add(this.txtServer);
            this.pnlSelectDB.Controls.Add(this.lblDatabase);
            this.pnlSelectDB.Controls.Add(this.txtDatabase);
            this.pnlSelectDB.Controls.Add(this.lblUserName);
            this.pnlSelectDB.Controls.Add(this.txtUserName);
            this.pnlSelectDB.Controls.Add(this.lblPassword);
            this.pnlSelectDB.Controls.Add(this.txtPassword);

            this.lblServer.Text = "Server";
            this.lblServer.Location = new Point(0, 4);
            this.lblServer.Size = new Size(88, 16);
            this.txtServer.Location = new Point(88, 0);
            this.txtServer.Size = new Size(216, 20);

            this.lblDatabase.Text = "Database";
            this.lblDatabase.Location = new Point(0, 30);
            this.lblDatabase.Size = new Size(88, 16);
            this.txtDatabase.Location = new Point(88, 26);
            this.txtDatabase.Size = new Size(216, 20);

            this.lblUserName.Text = "User Name";
            this.lblUserName.Location = new Point(0, 56);
            this.lblUserName.Size = new Size(88, 16);
            this.txtUserName.Location = new Point(88, 52);
            this.txtUserName.Size = new Size(216, 20);

            this.lblPassword.Text = "Password";
            this.lblPassword.Location = new Point(0, 82);
            this.lblPassword.Size = new Size(88, 16);
            this.txtPassword.Location = new Point(88, 78);
            this.txtPassword.Size = new Size(216, 20);
            this.txtPassword.UseSystemPasswordChar = true;

            this.chkRelateLogin.Text = "Windows Authentication";
            this.chkRelateLogin.Location = new Point(8, 122);
            this.chkRelateLogin.Size = new Size(200, 20);

            this.cmbAccountPeriod.Location = new Point(96, 146);
            this.cmbAccountPeriod.Size = new Size(216, 21);

            this.lblPeriod.Text = "Account Period";
            this.lblPeriod.Location = new Point(8, 149);
            this.lblPeriod.Size = new Size(88, 16);

            this.btnOGOK.Text = "&OK";
            this.btnOGOK.Location = new Point(156, 178);
            this.btnOGOK.Size = new Size(75, 25);
            this.btnOGOK.Click += new EventHandler(this.btnOGOK_Click);

            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Location = new Point(237, 178);
            this.btnCancel.Size = new Size(75, 25);
            this.btnCancel.DialogResult = DialogResult.Cancel;

            this.Text = "Login";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(320, 210);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Controls.Add(this.pnlSelectDB);
            this.Controls.Add(this.chkRelateLogin);
            this.Controls.Add(this.lblPeriod);
            this.Controls.Add(this.cmbAccountPeriod);
            this.Controls.Add(this.btnOGOK);
            this.Controls.Add(this.btnCancel);
            this.AcceptButton = this.btnOGOK;
            this.CancelButton = this.btnCancel;
            this.pnlSelectDB.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private string BuildConnectionString()
        {
            SqlConnectionStringBuilder objBuilder = new SqlConnectionStringBuilder();
            objBuilder.DataSource = txtServer.Text.Trim();
            objBuilder.InitialCatalog = txtDatabase.Text.Trim();
            // With Windows authentication, the user name and password are left out of the string
            // entirely; the password is never trimmed, since spaces may be part of it.
            if (chkRelateLogin.Checked)
                objBuilder.IntegratedSecurity = true;
            else
            {
                objBuilder.UserID = txtUserName.Text.Trim();
                objBuilder.Password = txtPassword.Text;
                // Keeps the password in ConnectionString after Open. The string that btnOGOK_Click
                // copies to RelateVariables can then open further connections, as
                // RelateFunctions.NewConnection and ConnectSmtp do.
                objBuilder.PersistSecurityInfo = true;
            }
            return objBuilder.ConnectionString;
        }

        /// <summary>
        /// Fills the login with the given values and opens the database with them. strIntegratedSecurity
        /// "True", "Yes" or "SSPI" asks for Windows authentication. Returns whether it opened.
        /// </summary>
        public bool OpenConnection(string strProviderName, string strDataSource, string strInitialCatalog, string strIntegratedSecurity, string strUserID, string strPassword)
        {
            strProvider = strProviderName;
            txtServer.Text = strDataSource;
            txtDatabase.Text = strInitialCatalog;
            string strSecurity = "";
            if (strIntegratedSecurity != null)
                strSecurity = strIntegratedSecurity.Trim().ToLower();
            // For example, " SSPI" or "Yes" checks the box, while "False", "1", "" or null leaves
            // SQL Server authentication.
            chkRelateLogin.Checked = strSecurity == "true" || strSecurity == "yes" || strSecurity == "sspi";
            txtUserName.Text = strUserID;
            txtPassword.Text = strPassword;
            try
            {
                // A previous connection is closed before it is replaced, so repeated calls keep
                // one open connection.
                if (objConnection != null) objConnection.Close();
                objConnection = new SqlConnection(BuildConnectionString());
                objConnection.Open();
                RelateFunctions.WriteToLogFile(DateTime.Now + " - Login opened " + txtDatabase.Text + " on " + txtServer.Text);
                return true;
            }
            catch (Exception ex)
            {
                RelateFunctions.WriteToLogFile(DateTime.Now + " - Login could not open " + txtDatabase.Text + " on " + txtServer.Text + " : " + ex.Message);
                objConnection = null;
                return false;
            }
        }

        /// <summary>
        /// Completes the login: an account period must be chosen and the database must open. The
        /// open connection goes to RelateVariables, and the login is recorded as the product's
        /// last connection settings.
        /// </summary>
        public void btnOGOK_Click(object sender, EventArgs e)
        {
            // The period is checked before any connection work, so a missing period never opens or
            // stores anything.
            if (cmbAccountPeriod.SelectedIndex < 0)
            {
                RelateMessage.MsgEnter("Account Period");
                return;
            }
            if (objConnection == null || objConnection.State != System.Data.ConnectionState.Open)
            {
                // The checkbox is passed as "True" or "False", which OpenConnection maps back to
                // the same state; a failed open is already logged, and the dialog stays up.
                if (!OpenConnection(strProvider, txtServer.Text, txtDatabase.Text, chkRelateLogin.Checked ? "True" : "False", txtUserName.Text, txtPassword.Text))
                    return;
            }
            RelateVariables.Conn = objConnection;
            RelateVariables.ConnectionString = objConnection.ConnectionString;

            // Each SetSetting loads and rewrites the settings file. Windows authentication stores
            // an empty user name and password. Otherwise the password is kept encrypted, and an
            // empty password stays empty.
            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "ServerName", txtServer.Text.Trim());
            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "DatabaseName", txtDatabase.Text.Trim());
            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "AuthenticationType", chkRelateLogin.Checked ? "Windows Authentication" : "SQL Server Authentication");
            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "DatabaseUserName", chkRelateLogin.Checked ? "" : txtUserName.Text.Trim());
            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "DatabasePassword", chkRelateLogin.Checked ? "" : RelateFunctions.Encrypt(txtPassword.Text));
            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "NetworkProtocol", "TCP/IP");

            // Setting DialogResult closes a dialog shown with ShowDialog and gives the caller OK.
            DialogResult = DialogResult.OK;
        }
    }
}

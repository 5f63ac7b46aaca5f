using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using AlertManager;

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
        private TextBox txtServer;
        private TextBox txtDatabase;
        private TextBox txtUserName;
        private TextBox txtPassword;
        private Button btnOGOK;
        private Button btnCancel;
        private SqlConnection objConnection;
        private string strProvider = "";

        public frmLogin()
        {
            Text = "Login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 210);
            MaximizeBox = false;
            MinimizeBox = false;

            pnlSelectDB = new Panel { Location = new Point(8, 8), Size = new Size(304, 110) };
            txtServer = AddField(pnlSelectDB, "Server", 0);
            txtDatabase = AddField(pnlSelectDB, "Database", 1);
            txtUserName = AddField(pnlSelectDB, "User Name", 2);
            txtPassword = AddField(pnlSelectDB, "Password", 3);
            txtPassword.UseSystemPasswordChar = true;

            chkRelateLogin = new CheckBox { Text = "Windows Authentication", Location = new Point(8, 122), Size = new Size(200, 20) };
            cmbAccountPeriod = new AccountPeriodComboBox { Location = new Point(96, 146), Size = new Size(216, 21) };
            Label lblPeriod = new Label { Text = "Account Period", Location = new Point(8, 149), Size = new Size(88, 16) };

            btnOGOK = new Button { Text = "&OK", Location = new Point(156, 178), Size = new Size(75, 25) };
            btnOGOK.Click += btnOGOK_Click;
            btnCancel = new Button { Text = "&Cancel", Location = new Point(237, 178), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { pnlSelectDB, chkRelateLogin, lblPeriod, cmbAccountPeriod, btnOGOK, btnCancel });
            AcceptButton = btnOGOK;
            CancelButton = btnCancel;
        }

        private static TextBox AddField(Panel pnl, string strCaption, int intRow)
        {
            pnl.Controls.Add(new Label { Text = strCaption, Location = new Point(0, 4 + intRow * 26), Size = new Size(88, 16) });
            TextBox txt = new TextBox { Location = new Point(88, intRow * 26), Size = new Size(216, 20) };
            pnl.Controls.Add(txt);
            return txt;
        }

        private string BuildConnectionString()
        {
            SqlConnectionStringBuilder objBuilder = new SqlConnectionStringBuilder();
            objBuilder.DataSource = txtServer.Text.Trim();
            objBuilder.InitialCatalog = txtDatabase.Text.Trim();
            if (chkRelateLogin.Checked)
                objBuilder.IntegratedSecurity = true;
            else
            {
                objBuilder.UserID = txtUserName.Text.Trim();
                objBuilder.Password = txtPassword.Text;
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
            strProvider = strProviderName ?? "";
            txtServer.Text = strDataSource ?? "";
            txtDatabase.Text = strInitialCatalog ?? "";
            string strSecurity = (strIntegratedSecurity ?? "").Trim().ToLower();
            chkRelateLogin.Checked = strSecurity == "true" || strSecurity == "yes" || strSecurity == "sspi";
            txtUserName.Text = strUserID ?? "";
            txtPassword.Text = strPassword ?? "";
            try
            {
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
            if (cmbAccountPeriod.SelectedIndex < 0)
            {
                RelateMessage.MsgEnter("Account Period");
                return;
            }
            if (objConnection == null || objConnection.State != System.Data.ConnectionState.Open)
            {
                if (!OpenConnection(strProvider, txtServer.Text, txtDatabase.Text, chkRelateLogin.Checked ? "True" : "False", txtUserName.Text, txtPassword.Text))
                    return;
            }
            RelateVariables.Conn = objConnection;
            RelateVariables.ConnectionString = objConnection.ConnectionString;

            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "ServerName", txtServer.Text.Trim());
            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "DatabaseName", txtDatabase.Text.Trim());
            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "AuthenticationType", chkRelateLogin.Checked ? "Windows Authentication" : "SQL Server Authentication");
            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "DatabaseUserName", chkRelateLogin.Checked ? "" : txtUserName.Text.Trim());
            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "DatabasePassword", chkRelateLogin.Checked ? "" : RelateFunctions.Encrypt(txtPassword.Text));
            RelateFunctions.SetSetting(RelateFunctions.strDRIVEKey, "NetworkProtocol", "TCP/IP");

            DialogResult = DialogResult.OK;
        }
    }
}

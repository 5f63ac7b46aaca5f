/*
 * A modal dialog that edits the SQL Server connection settings: server, database, authentication
 * type, user name, password and network protocol. On load it fills its controls from the shared
 * RelateVariables values. Test Connection and the "..." button each build a connection string from
 * whatever the controls hold at that moment. OK validates the input, then copies the trimmed
 * values into the instance fields, into RelateVariables and into the RelateFunctions setters
 * before closing. Cancel closes the dialog and changes nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using RelateCommon.Functions;

namespace AlertManager
{
    /// <summary>
    /// Callers read the outcome through DialogResult and the ServerName and DatabaseName properties
    /// once the dialog has closed.
    /// </summary>
    public class frm_ChangeDatabase : System.Windows.Forms.Form
    {
        #region Class Level Declarations
        //
        private string ConnStr;
        /// <summary>
        /// These fields are filled from the controls only when OK passes validation; the
        /// two-argument constructor sets just the server and database fields.
        /// </summary>
        private string strServerName;
        private string strDatabaseName;
        private string strAuthenticationType;
        private string strDatabaseUserName;
        private string strDatabasePassword;
        private string strNetworkProtocol;
        //
        #endregion Class Level Declarations

        #region Class Member Declarations
        //
        public string ServerName
        {
            // Returns the constructor argument until OK replaces it, or null when the
            // parameterless constructor was used and OK was never accepted.
            get { return strServerName; }
        }
        //
        public string DatabaseName
        {
            get { return strDatabaseName; }
        }
        //
        #endregion Class Member Declarations

        #region System Generated Codes
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbl_Database;
        private System.Windows.Forms.TextBox txt_Server;
        private System.Windows.Forms.Label lbl_Server;
        private System.Windows.Forms.Button btn_Test;
        private System.Windows.Forms.ComboBox cmb_Authentication;
        private System.Windows.Forms.Button btn_PopulateDatabase;
        private System.Windows.Forms.ComboBox cmb_Database;
        private System.Windows.Forms.ComboBox cmb_Protocol;
        private System.Windows.Forms.TextBox txt_Password;
        private System.Windows.Forms.TextBox txt_Username;
        private System.Windows.Forms.Label lbl_Protocol;
        private System.Windows.Forms.Label lbl_Password;
        private System.Windows.Forms.Label lbl_Username;
        private System.Windows.Forms.Label lbl_Authentication;
        private System.Windows.Forms.Button btn_Ok;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.PictureBox pbx_Logo;
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit dispose; the base form always
            // gets the call.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The item order set here matters: the Load handler selects authentication and protocol by
        /// index, so index 0 must stay Windows Authentication and Named Pipes, and index 1 SQL
        /// Server Authentication and TCP/IP.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frm_ChangeDatabase));
            this.lbl_Database = new System.Windows.Forms.Label();
            this.txt_Server = new System.Windows.Forms.TextBox();
            this.lbl_Server = new System.Windows.Forms.Label();
            this.pbx_Logo = new System.Windows.Forms.PictureBox();
            this.btn_Test = new System.Windows.Forms.Button();
            this.cmb_Authentication = new System.Windows.Forms.ComboBox();
            this.btn_PopulateDatabase = new System.Windows.Forms.Button();
            this.cmb_Database = new System.Windows.Forms.ComboBox();
            this.cmb_Protocol = new System.Windows.Forms.ComboBox();
            this.txt_Password = new System.Windows.Forms.TextBox();
            this.txt_Username = new System.Windows.Forms.TextBox();
            this.lbl_Protocol = new System.Windows.Forms.Label();
            this.lbl_Password = new System.Windows.Forms.Label();
            this.lbl_Username = new System.Windows.Forms.Label();
            this.lbl_Authentication = new System.Windows.Forms.Label();
            this.btn_Ok = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbx_Logo)).BeginInit();
            this.SuspendLayout();
            // 
            // lbl_Database
            // 
            this.lbl_Database.AutoSize = true;
            this.lbl_Database.Location = new System.Drawing.Point(142, 39);
            this.lbl_Database.Name = "lbl_Database";
            this.lbl_Database.Size = new System.Drawing.Size(83, 13);
            this.lbl_Database.TabIndex = 2;
            this.lbl_Database.Text = "Database Name";
            // 
            // txt_Server
            // 
            this.txt_Server.Location = new System.Drawing.Point(258, 12);
            this.txt_Server.Name = "txt_Server";
            this.txt_Server.Size = new System.Drawing.Size(213, 21);
            this.txt_Server.TabIndex = 1;
            // 
            // lbl_Server
            // 
            this.lbl_Server.AutoSize = true;
            this.lbl_Server.Location = new System.Drawing.Point(142, 9);
            this.lbl_Server.Name = "lbl_Server";
            this.lbl_Server.Size = new System.Drawing.Size(69, 13);
            this.lbl_Server.TabIndex = 0;
            this.lbl_Server.Text = "Server Name";
            // 
            // pbx_Logo
            // 
            this.pbx_Logo.Image = ((System.Drawing.Image)(resources.GetObject("pbx_Logo.Image")));
            this.pbx_Logo.Location = new System.Drawing.Point(5, 7);
            this.pbx_Logo.Name = "pbx_Logo";
            this.pbx_Logo.Size = new System.Drawing.Size(121, 137);
            this.pbx_Logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbx_Logo.TabIndex = 7;
            this.pbx_Logo.TabStop = false;
            // 
            // btn_Test
            // 
            this.btn_Test.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Test.Location = new System.Drawing.Point(12, 161);
            this.btn_Test.Name = "btn_Test";
            this.btn_Test.Size = new System.Drawing.Size(111, 23);
            this.btn_Test.TabIndex = 9;
            this.btn_Test.Text = "Test Connection";
            this.btn_Test.Click += new System.EventHandler(this.btn_Test_Click);
            // 
            // cmb_Authentication
            // 
            this.cmb_Authentication.Items.AddRange(new object[] {
            "Windows Authentication",
            "SQL Server Authentication"});
            this.cmb_Authentication.Location = new System.Drawing.Point(258, 64);
            this.cmb_Authentication.Name = "cmb_Authentication";
            this.cmb_Authentication.Size = new System.Drawing.Size(213, 21);
            this.cmb_Authentication.TabIndex = 11;
            this.cmb_Authentication.SelectedIndexChanged += new System.EventHandler(this.cmb_Authentication_SelectedIndexChanged);
            // 
            // btn_PopulateDatabase
            // 
            this.btn_PopulateDatabase.Location = new System.Drawing.Point(442, 39);
            this.btn_PopulateDatabase.Name = "btn_PopulateDatabase";
            this.btn_PopulateDatabase.Size = new System.Drawing.Size(27, 19);
            this.btn_PopulateDatabase.TabIndex = 12;
            this.btn_PopulateDatabase.TabStop = false;
            this.btn_PopulateDatabase.Text = "...";
            this.btn_PopulateDatabase.Click += new System.EventHandler(this.btn_PopulateDatabase_Click);
            // 
            // cmb_Database
            // 
            this.cmb_Database.Location = new System.Drawing.Point(258, 39);
            this.cmb_Database.Name = "cmb_Database";
            this.cmb_Database.Size = new System.Drawing.Size(180, 21);
            this.cmb_Database.TabIndex = 13;
            // 
            // cmb_Protocol
            // 
            this.cmb_Protocol.Items.AddRange(new object[] {
            "Named Pipes",
            "TCP/IP"});
            this.cmb_Protocol.Location = new System.Drawing.Point(258, 137);
            this.cmb_Protocol.Name = "cmb_Protocol";
            this.cmb_Protocol.Size = new System.Drawing.Size(213, 21);
            this.cmb_Protocol.TabIndex = 16;
            // 
            // txt_Password
            // 
            this.txt_Password.Location = new System.Drawing.Point(258, 113);
            this.txt_Password.MaxLength = 0;
            this.txt_Password.Name = "txt_Password";
            this.txt_Password.PasswordChar = '*';
            this.txt_Password.Size = new System.Drawing.Size(213, 21);
            this.txt_Password.TabIndex = 15;
            // 
            // txt_Username
            // 
            this.txt_Username.Location = new System.Drawing.Point(258, 89);
            this.txt_Username.MaxLength = 0;
            this.txt_Username.Name = "txt_Username";
            this.txt_Username.Size = new System.Drawing.Size(213, 21);
            this.txt_Username.TabIndex = 14;
            // 
            // lbl_Protocol
            // 
            this.lbl_Protocol.AutoSize = true;
            this.lbl_Protocol.Location = new System.Drawing.Point(142, 138);
            this.lbl_Protocol.Name = "lbl_Protocol";
            this.lbl_Protocol.Size = new System.Drawing.Size(89, 13);
            this.lbl_Protocol.TabIndex = 20;
            this.lbl_Protocol.Text = "Network Protocol";
            // 
            // lbl_Password
            // 
            this.lbl_Password.AutoSize = true;
            this.lbl_Password.Location = new System.Drawing.Point(142, 115);
            this.lbl_Password.Name = "lbl_Password";
            this.lbl_Password.Size = new System.Drawing.Size(53, 13);
            this.lbl_Password.TabIndex = 19;
            this.lbl_Password.Text = "Password";
            // 
            // lbl_Username
            // 
            this.lbl_Username.AutoSize = true;
            this.lbl_Username.Location = new System.Drawing.Point(142, 91);
            this.lbl_Username.Name = "lbl_Username";
            this.lbl_Username.Size = new System.Drawing.Size(59, 13);
            this.lbl_Username.TabIndex = 18;
            this.lbl_Username.Text = "User Name";
            // 
            // lbl_Authentication
            // 
            this.lbl_Authentication.AutoSize = true;
            this.lbl_Authentication.Location = new System.Drawing.Point(142, 67);
            this.lbl_Authentication.Name = "lbl_Authentication";
            this.lbl_Authentication.Size = new System.Drawing.Size(77, 13);
            this.lbl_Authentication.TabIndex = 17;
            this.lbl_Authentication.Text = "Authentication";
            // 
            // btn_Ok
            // 
            this.btn_Ok.Location = new System.Drawing.Point(315, 161);
            this.btn_Ok.Name = "btn_Ok";
            this.btn_Ok.Size = new System.Drawing.Size(75, 23);
            this.btn_Ok.TabIndex = 21;
            this.btn_Ok.Text = "OK";
            this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(396, 161);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 22;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // frm_ChangeDatabase
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(479, 189);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Ok);
            this.Controls.Add(this.lbl_Protocol);
            this.Controls.Add(this.lbl_Password);
            this.Controls.Add(this.lbl_Username);
            this.Controls.Add(this.lbl_Authentication);
            this.Controls.Add(this.cmb_Protocol);
            this.Controls.Add(this.txt_Password);
            this.Controls.Add(this.txt_Username);
            this.Controls.Add(this.btn_PopulateDatabase);
            this.Controls.Add(this.cmb_Database);
            this.Controls.Add(this.cmb_Authentication);
            this.Controls.Add(this.btn_Test);
            this.Controls.Add(this.pbx_Logo);
            this.Controls.Add(this.txt_Server);
            this.Controls.Add(this.lbl_Database);
            this.Controls.Add(this.lbl_Server);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frm_ChangeDatabase";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Change Database";
            this.Load += new System.EventHandler(this.frm_ChangeDatabase_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbx_Logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion System Generated Codes

        //
        #region Constructors
        //
        public frm_ChangeDatabase(string strServer, string strDatabase)
        {
            // Controls must exist before anything else touches them, so layout runs first; the
            // arguments go only to the fields and are not shown in the controls.
            InitializeComponent();

            strServerName = strServer;
            strDatabaseName = strDatabase;
        }
        //
        public frm_ChangeDatabase()
        {
            InitializeComponent();
        }
        //
        #endregion Constructors

        #region Events
        //
        private void frm_ChangeDatabase_Load(object sender, System.EventArgs e)
        {
            // The controls are filled from the shared settings, not from the constructor
            // arguments.
            txt_Server.Text = RelateVariables.DatabaseServerName;
            cmb_Database.Text = RelateVariables.DatabaseName;

            // if blank, make it as windows authentication
            if (RelateVariables.AuthenticationType == "")
                RelateVariables.AuthenticationType = "Windows Authentication";

            // Only the exact text "Windows Authentication" picks index 0; any other non-blank
            // value, such as "SQL", picks index 1. Setting SelectedIndex fires
            // cmb_Authentication_SelectedIndexChanged straight away.
            if (RelateVariables.AuthenticationType == "Windows Authentication")
                cmb_Authentication.SelectedIndex = 0;
            else
                cmb_Authentication.SelectedIndex = 1;

            txt_Username.Text = RelateVariables.DatabaseUserName;
            txt_Password.Text = RelateVariables.DatabasePassword;

            // A blank protocol becomes Named Pipes and is written back to the shared settings. Any
            // other value that is not exactly "Named Pipes" selects TCP/IP.
            if (RelateVariables.NetworkProtocol == "")
                RelateVariables.NetworkProtocol = "Named Pipes";

            if (RelateVariables.NetworkProtocol == "Named Pipes")
                cmb_Protocol.SelectedIndex = 0;
            else
                cmb_Protocol.SelectedIndex = 1;

            // empty the user name and password if windows authentication
            if (cmb_Authentication.Text.Trim() == "Windows Authentication")
            {
                // This repeats the handler's clearing step. The handler ran when SelectedIndex was
                // set, but the two lines after it loaded the stored credentials into the boxes
                // again.
                txt_Username.Text = "";
                txt_Password.Text = "";
                txt_Username.Enabled = false;
                txt_Password.Enabled = false;
            }
            else
            {
                txt_Username.Enabled = true;
                txt_Password.Enabled = true;
            }
        }
        //
        private void btn_Ok_Click(object sender, System.EventArgs e)
        {
            // If validation fails, the dialog stays open and no field or shared setting changes.
            if (IsValidData())
            {
                // The same trimmed values go to the instance fields and to RelateVariables, and
                // are then passed to the RelateFunctions setters.
                strServerName = txt_Server.Text.Trim();
                strDatabaseName = cmb_Database.Text.Trim();
                strAuthenticationType = cmb_Authentication.Text.Trim();
                strDatabaseUserName = txt_Username.Text.Trim();
                strDatabasePassword = txt_Password.Text.Trim();
                strNetworkProtocol = cmb_Protocol.Text.Trim();

                RelateVariables.DatabaseServerName = txt_Server.Text.Trim();
                RelateVariables.DatabaseName = cmb_Database.Text.Trim();
                RelateVariables.AuthenticationType = cmb_Authentication.Text.Trim();
                RelateVariables.DatabaseUserName = txt_Username.Text.Trim();
                RelateVariables.DatabasePassword = txt_Password.Text.Trim();
                RelateVariables.NetworkProtocol = cmb_Protocol.Text.Trim();

                RelateFunctions.SetServerName(RelateVariables.DatabaseServerName);
                RelateFunctions.SetDatabaseName(RelateVariables.DatabaseName);
                RelateFunctions.SetDatabaseAuthenticationType(RelateVariables.AuthenticationType);
                RelateFunctions.SetDatabaseUserName(RelateVariables.DatabaseUserName);
                // Only the password goes through RelateFunctions.Encrypt before its setter.
                // RelateVariables keeps the trimmed text as it was typed.
                RelateFunctions.SetDatabasePassword(RelateFunctions.Encrypt(RelateVariables.DatabasePassword));
                RelateFunctions.SetNetworkProtocol(RelateVariables.NetworkProtocol);

                // Setting DialogResult on a modal form closes it and returns OK to the ShowDialog
                // caller.
                DialogResult = System.Windows.Forms.DialogResult.OK;

            }
        }
        //
        private void btn_Cancel_Click(object sender, System.EventArgs e)
        {
            // Cancel leaves both the instance fields and the shared settings untouched.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
        //
        private void btn_Test_Click(object sender, System.EventArgs e)
        {
            // The test goes through the same validation as OK, so it never tries to connect while
            // the server or database is empty.
            if (IsValidData())
                ConnectDatabase();
        }
        //
        private void cmb_Authentication_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Switching to Windows authentication wipes the typed credentials. Switching back
            // re-enables the boxes but does not restore their old values.
            if (cmb_Authentication.Text.Trim() == "Windows Authentication")
            {
                txt_Username.Text = "";
                txt_Password.Text = "";
                txt_Username.Enabled = false;
                txt_Password.Enabled = false;
            }
            else
            {
                txt_Username.Enabled = true;
                txt_Password.Enabled = true;
            }
        }
        //
        private void btn_PopulateDatabase_Click(object sender, System.EventArgs e)
        {
            // Only the server is passed in trimmed. Credentials, authentication and protocol are
            // read from the controls inside the method.
            PopulateDatabase(txt_Server.Text.Trim());
        }
        #endregion Events

        #region Functions/Procedures
        //
        private void ConnectDatabase()
        {
            // The connection is opened and closed at once, only to prove the settings work.
            // Success or the exception message is shown through RelateMessage.MsgInformation, and
            // nothing is saved.
            string strConnSttring;
            SqlConnection sqlConnect = new SqlConnection();

            // The comparison is exact and untrimmed, so any other text in the box, including text
            // typed by hand, takes the SQL Server login branch.
            if (cmb_Authentication.Text == "Windows Authentication")
            {
                try
                {
                    // The np: prefix selects Named Pipes and tcp: selects TCP/IP. Any protocol text
                    // other than Named Pipes falls through to TCP/IP.
                    if (cmb_Protocol.Text == "Named Pipes")
                        strConnSttring = "Server = np:" + txt_Server.Text.Trim() + "; Database = " + cmb_Database.Text.Trim() + "; Trusted_Connection = True;";
                    else
                        strConnSttring = "Server = tcp:" + txt_Server.Text.Trim() + "; Database = " + cmb_Database.Text.Trim() + "; Trusted_Connection = True;";

                    sqlConnect.ConnectionString = strConnSttring;
                    sqlConnect.Open();
                    sqlConnect.Close();
                    RelateMessage.MsgInformation("Database Connection is successful!");
                }
                catch (Exception ex)
                {
                    RelateMessage.MsgInformation(ex.Message);
                }
            }
            else
            {
                try
                {
                    // For example, server "srv", database "Alerts", user "sa" and TCP/IP give
                    // "Server = tcp:srv; Database = Alerts; User ID = sa; Password = ...;
                    // Trusted_Connection = False; PersistSecurityInfo = True;".
                    if (cmb_Protocol.Text == "Named Pipes")
                        strConnSttring = "Server = np:" + txt_Server.Text.Trim() + "; Database = " + cmb_Database.Text.Trim() + "; User ID = " + txt_Username.Text.Trim() + "; Password = " + txt_Password.Text.Trim() + "; Trusted_Connection = False; PersistSecurityInfo = True;";
                    else
                        strConnSttring = "Server = tcp:" + txt_Server.Text.Trim() + "; Database = " + cmb_Database.Text.Trim() + "; User ID = " + txt_Username.Text.Trim() + "; Password = " + txt_Password.Text.Trim() + "; Trusted_Connection = False; PersistSecurityInfo = True;";

                    sqlConnect.ConnectionString = strConnSttring;
                    sqlConnect.Open();
                    sqlConnect.Close();
                    RelateMessage.MsgInformation("Database Connection is successful!");                                        
                }
                catch (Exception ex)
                {
                    RelateMessage.MsgInformation(ex.Message);                            
                }
            }
        }
        //
        private bool IsValidData()
        {
            // Checks run in order (server, then database, then user name) and stop at the first
            // gap, focusing that control. A password is never required, and under Windows
            // authentication no user name is required either.
            bool blnReturn = true;

            if (txt_Server.Text.Trim().Length == 0)
            {
                RelateMessage.MsgEnter("Server Name");
                txt_Server.Focus();
                return false;
            }
            else if (cmb_Database.Text.Trim().Length == 0)
            {
                RelateMessage.MsgEnter("Database Name");
                cmb_Database.Focus();
                return false;
            }
            else
            {
                if (cmb_Authentication.Text == "SQL Server Authentication")
                {
                    if (txt_Username.Text.Trim() == "")
                    {
                        RelateMessage.MsgEnter("User Name");
                        txt_Username.Focus();
                        return false;
                    }
                }
            }

            return blnReturn;
        }
        //
        private void PopulateDatabase(string strServer)
        {
            // A probe against master with the current credentials sets blnEnable. A failed probe
            // is swallowed silently, and the database list keeps its old items.
            bool blnEnable = false;
            string strConnSttring;
            SqlConnection sqlConnect = new SqlConnection();

            if (cmb_Authentication.Text == "Windows Authentication")
            {
                try
                {
                    if (cmb_Protocol.Text == "Named Pipes")
                        strConnSttring = "Server = np:" + strServer + "; Database = master; Trusted_Connection = True;";
                    else
                        strConnSttring = "Server = tcp:" + strServer + "; Database = master; Trusted_Connection = True;";

                    sqlConnect.ConnectionString = strConnSttring;
                    sqlConnect.Open();
                    sqlConnect.Close();
                    blnEnable = true;

                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    if (cmb_Protocol.Text == "Named Pipes")
                        strConnSttring = "Server = np:" + strServer + "; Database = master; User ID = " + txt_Username.Text.Trim() + "; Password = " + txt_Password.Text.Trim() + "; Trusted_Connection = False; PersistSecurityInfo = True;";
                    else
                        strConnSttring = "Server = tcp:" + strServer + "; Database = master; User ID = " + txt_Username.Text.Trim() + "; Password = " + txt_Password.Text.Trim() + "; Trusted_Connection = False; PersistSecurityInfo = True;";

                    sqlConnect.ConnectionString = strConnSttring;
                    sqlConnect.Open();
                    sqlConnect.Close();
                    blnEnable = true;
                }
                catch
                {
                }
            }

            // The probe closed the connection, which is why it is reopened below before the query
            // runs.
            if (blnEnable)
            {
                string strSql;
                strSql = "";
                // Only database names containing DRIVE are listed, sorted by name. Whether the
                // match ignores case depends on the server collation.
                strSql = "SELECT Name FROM sysdatabases WHERE Name LIKE '%DRIVE%' ORDER BY Name ";
                SqlCommand cmd = new SqlCommand(strSql, sqlConnect);

                try
                {
                    if (sqlConnect.State == System.Data.ConnectionState.Closed)
                    {
                        sqlConnect.Open();
                    }

                    SqlDataReader objReader = null;
                    objReader = cmd.ExecuteReader();

                    // The old items are cleared only after ExecuteReader succeeds, so a query that
                    // fails there leaves the previous list in place. The combo box's Text is not
                    // changed.
                    cmb_Database.Items.Clear();
                    while (objReader.Read())
                    {
                        cmb_Database.Items.Add(objReader["Name"].ToString());
                    }
                    objReader.Close();
                }
                catch (SqlException)
                {
                    // Only SqlException is caught here. In that case the connection is closed and
                    // the command disposed, and the list keeps whatever was added before the
                    // failure.
                    sqlConnect.Close();
                    cmd.Dispose();
                }
            }
            // The connection is disposed both after a successful listing and after a failed probe.
            sqlConnect.Dispose();
        }
        #endregion Functions/Procedures
    }
}

/*
 * Starts the alert application. It finds where the master config file lives, loads it, and logs in
 * to the database through a login form that is never shown. It then applies skin and culture
 * settings and runs frmMain. Any command-line argument ends the process before the UI starts, and
 * the argument "setpath" first saves the current directory as the config location.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using DevExpress.Skins;
using DevExpress.LookAndFeel;
using RelateCommon.Functions;

namespace AlertManager
{
    static class Program
    {
        static string fileConfig = "Relateconfig.Master";
        static string configPath = "";
        static string configFile = "";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            configPath = RelateFunctions.GetPath("LOC");

            if (args.Length == 0)
            {
                configFile = Path.Combine(configPath, fileConfig);
            }
            else if (args.Length >= 1)
            {
                string first = args[0];
                // Every non-empty argument list exits here with code 0, so "setpath" only records
                // the location and any other argument just exits.
                if (first == "setpath")
                {
                    configPath = Environment.CurrentDirectory;
                    configFile = Path.Combine(configPath, fileConfig);
                    RelateFunctions.WriteToLogFile(" configPath refreshed to : " + configPath);
                    RelateFunctions.SetPath("LOC", ref configPath);
                }
                Environment.Exit(0);
                return;
            }
            // Must run before frmMain is built, because the frmMain constructor reads
            // RelateVariables.ConnectionString and RelateVariables.Conn.
            ReadxmlAndConnectDatabase(configFile);

            DevExpress.Skins.SkinManager.EnableFormSkins();
            // Later another option is to set this from main database and make changes togather .
            UserLookAndFeel.Default.SetSkinStyle("Sharp Plus");

            // This is set after the config is read, so the timestamp logged while connecting uses
            // the machine's culture, while the form formats dates and numbers as en-NZ.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-NZ");
            string strSettingVersion = " - " + RelateFunctions.GetVersionInfo();
            Application.EnableVisualStyles();
            Application.Run(new frmMain());

        }

        static void ReadxmlAndConnectDatabase(string fileConfigMaster)
        {
            RelateFunctions.WriteToLogFile(System.DateTime.Now + " - File Path : " + fileConfigMaster);
            // Fills the static RelateVariables values that OpenConnection reads below, so it must
            // come first.
            RelateVariables.GetXmlConfigValues(fileConfigMaster, " OpenConnection ", " Write To Log ");

            RelateControls.frmLogin objLogin = new RelateControls.frmLogin();
            objLogin.pnlSelectDB.Enabled = false;
            objLogin.chkRelateLogin.Enabled = false;
            objLogin.cmbAccountPeriod.Enabled = false;
            objLogin.cmbAccountPeriod.SelectedApplication = 1;
            objLogin.cmbAccountPeriod.SelectedIndex = 0;
            objLogin.OpenConnection(RelateVariables.Provider, RelateVariables.DataSource, RelateVariables.InitialCatalog, RelateVariables.IntegratedSecurity, RelateVariables.UserID, RelateVariables.Password);
            
            // The login form is configured but never displayed; its OK handler is called directly
            // with a dummy sender to finish the login without user input.
            objLogin.btnOGOK_Click(new object(), new EventArgs());
        }
    }
}

/*
 * Drives the program's start, its settings and database dialogs, mail-settings recovery, tray
 * commands and the setpath command line from xUnit, mostly by reflection on the forms' private
 * fields and handlers. StartFixture starts an SMTP server and writes a StaffID 0 sender row that
 * points at it. It then builds one frmMain after loading the config file through Program's private
 * reader, and every test in AlertManagerTests shares that frmMain. Its static helpers Sql, Field,
 * Call and Click let tests query the database and reach non-public members. Tests that change the
 * stored connection, the timer or the SMTP port put them back, so later tests find the shared
 * frmMain working.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using AlertManager;
using netDumbster.smtp;
using Xunit;

namespace AlertManager.Tests
{
    // Runs the program's start as Program.Main does (config, login, frmMain) once against the
    // SQL Server stand-in, with a sender account on an SMTP server on 127.0.0.1.
    public class StartFixture : IDisposable
    {
        public const string Conn = "data source=127.0.0.1;initial catalog=RelateCRM;user id=relate;password=relate;persist security info=True";
        /// <summary>
        /// The file name counts as one path segment. So from
        /// tests/AlertManager.Tests/AlertManagerTests.cs the three .. steps reach the folder above
        /// tests, and Dir ends in the AlertManager folder beside it.
        /// </summary>
        public static readonly string Dir = Path.GetFullPath(Path.Combine(Source(), "../../../AlertManager"));   // found from this file, as --artifacts-path moves the build
        /// <summary>
        /// CallerFilePath makes file the path of this source file, so Source() needs no argument.
        /// </summary>
        private static string Source([System.Runtime.CompilerServices.CallerFilePath] string file = "") => file;
        public readonly SimpleSmtpServer Smtp;
        public readonly frmMain Main;

        public StartFixture()
        {
            int port = 2525;   // MailSettings keeps the port as a short
            // Each port already in use makes Start throw SocketException and the loop tries the
            // next one. For example, with 2525 and 2526 taken the server starts on 2527, and that
            // number goes into SMTPPort below.
            while (Smtp == null)
            {
                try { Smtp = SimpleSmtpServer.Start(port); } catch (SocketException) { port++; }
            }
            // The row is deleted before the insert, so exactly one StaffID 0 row exists even after
            // an earlier run left one.
            Sql("DELETE FROM MailSettings WHERE StaffID = 0");
            Sql("INSERT INTO MailSettings (StaffID, AccountName, EMail, SMTPServer, SMTPPort, IsDefault, IsAuthenticate, OutSSL) VALUES (0, 'Relate Practice', 'alerts@example.com', '127.0.0.1', " + port + ", 'Yes', 'No', 'None')");
            RelateFunctions.SetServerName("");   // a first start: the login's settings are used
            // frmMain is built only after the sender row exists, so the alert pass it starts with
            // finds the account.
            Main = StartProgram();
        }

        /// <summary>
        /// This is used by the fixture and by tests that need a separate frmMain; each call reloads
        /// the config file.
        /// </summary>
        public static frmMain StartProgram()
        {
            World.Normalise();   // frmMain starts with an alert pass
            // Program and its config reader are not public, so they are reached by reflection and
            // invoked with a null target as a static method.
            Type program = typeof(frmMain).Assembly.GetType("AlertManager.Program");
            program.GetMethod("ReadxmlAndConnectDatabase", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Path.Combine(Dir, "Relateconfig.Master") });
            return new frmMain();
        }

        /// <summary>
        /// Each call opens its own connection and returns the first column of the first row. For
        /// DELETE, INSERT, UPDATE and ALTER it returns null. The SQL text is used as given, with no
        /// parameters.
        /// </summary>
        public static object Sql(string strSQL)
        {
            using (SqlConnection c = new SqlConnection(Conn))
            {
                c.Open();
                return new SqlCommand(strSQL, c).ExecuteScalar();
            }
        }

        /// <summary>
        /// The field is looked up on the object's runtime type. A wrong name makes GetValue fail on
        /// null, and a wrong T fails the cast.
        /// </summary>
        public static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// An exception thrown inside the target reaches the caller wrapped in
        /// TargetInvocationException, which several tests rely on.
        /// </summary>
        public static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);

        /// <summary>
        /// This passes the form itself as sender with EventArgs.Empty, matching the (object,
        /// EventArgs) signature of the handlers it names.
        /// </summary>
        public static void Click(object o, string name) => Call(o, name, o, EventArgs.Empty);

        public void Dispose()
        {
            Main.Dispose();
            Smtp.Stop();
        }
    }

    /// <summary>
    /// xUnit builds one StartFixture for this class and passes it to each test instance, so state
    /// changed through fx.Main carries over between tests.
    /// </summary>
    public class AlertManagerTests : IClassFixture<StartFixture>
    {
        private readonly StartFixture fx;

        public AlertManagerTests(StartFixture fixture) { fx = fixture; }

        [Fact]
        public void Start_ConnectsFromConfig_UpdatesSchema_ShowsServer()
        {
            // Dropping the column makes the start's schema update add it back; without that, the
            // query at the end of the test fails.
            StartFixture.Sql("ALTER TABLE TimesheetAlertData DROP COLUMN SendTo");
            using (frmMain main = StartFixture.StartProgram())
            {
                Assert.Equal("127.0.0.1", StartFixture.Field<TextBox>(main, "txt_Server").Text);
                Assert.Equal("RelateCRM", StartFixture.Field<TextBox>(main, "txt_Database").Text);
                Assert.True(StartFixture.Field<NotifyIcon>(main, "m_notifyicon").Visible);
            }
            // COUNT(SendTo) counts non-null values. The query runs only if the column exists, and
            // 0 shows the re-added column holds no values.
            Assert.Equal(0, Convert.ToInt32(StartFixture.Sql("SELECT COUNT(SendTo) FROM TimesheetAlertData")));
        }

        [Fact]
        public void Settings_SavedByDialog_AreReadBackByFetchSettings()
        {
            using (frmAlertManagerDlg dlg = new frmAlertManagerDlg())
            {
                // Calling the Load handler fills the controls from the stored settings before the
                // test edits them, as showing the dialog would.
                StartFixture.Click(dlg, "frmAlertManagerDlg_Load");
                StartFixture.Field<CheckBox>(dlg, "chk_Timesheet").Checked = true;
                StartFixture.Field<CheckBox>(dlg, "chk_TimesheetByEMailPartner").Checked = true;
                StartFixture.Field<RadioButton>(dlg, "rbtnTimesheetWeeklyManager").Checked = true;
                StartFixture.Field<TextBox>(dlg, "txtEmailSendToTimesheets").Text = "office@example.com";
                StartFixture.Click(dlg, "btn_OK_Click");
            }
            // FetchSettings is handed the section name in slot 0, and the test reads the other
            // slots back from the same array after the call.
            object[] a = { "Timesheet", "", "", "", "", "", "", "", "", "", "", "", "", "" };
            StartFixture.Call(fx.Main, "FetchSettings", a);
            Assert.Equal(new object[] { "Yes", "Weekly", "Yes" }, new[] { a[3], a[8], a[13] });
            Assert.Equal("office@example.com", StartFixture.Sql("SELECT ExtraEmail FROM AlertManagerSettings WHERE Section = 'Timesheet'"));
            using (frmAlertManagerDlg dlg = new frmAlertManagerDlg())
            {
                // A fresh dialog's Load must show the partner box checked again, so the choice is
                // read back from storage.
                StartFixture.Click(dlg, "frmAlertManagerDlg_Load");
                Assert.True(StartFixture.Field<CheckBox>(dlg, "chk_TimesheetByEMailPartner").Checked);
            }
        }

        // Fills the database dialog with the stand-in on this machine, as a user would.
        private static void EnterTheStandIn(Form f)
        {
            // SelectedIndex 1 picks each list's second entry, whatever its text.
            StartFixture.Field<ComboBox>(f, "cmb_Authentication").SelectedIndex = 1;
            StartFixture.Field<ComboBox>(f, "cmb_Protocol").SelectedIndex = 1;
            StartFixture.Field<TextBox>(f, "txt_Server").Text = "127.0.0.1";
            StartFixture.Field<TextBox>(f, "txt_Username").Text = "relate";
            StartFixture.Field<TextBox>(f, "txt_Password").Text = "relate";
            StartFixture.Field<ComboBox>(f, "cmb_Database").Text = "RelateCRM";
        }

        [Fact]
        public void ChangeDatabase_StoresTheChoice_ThatTheNextConnectUses()
        {
            using (frm_ChangeDatabase f = new frm_ChangeDatabase("", ""))
            {
                StartFixture.Click(f, "frm_ChangeDatabase_Load");
                EnterTheStandIn(f);
                StartFixture.Click(f, "btn_Ok_Click");
                Assert.Equal(DialogResult.OK, f.DialogResult);
            }
            // The stored password decrypts to the text typed in the dialog.
            Assert.Equal("relate", RelateFunctions.Decrypt(RelateFunctions.GetDatabasePassword()));
            // Clearing the box shows that ConnectToDatabase refills it from the stored choice.
            StartFixture.Field<TextBox>(fx.Main, "txt_Database").Text = "";
            Assert.True((bool)StartFixture.Call(fx.Main, "ConnectToDatabase"));
            Assert.Equal("RelateCRM", StartFixture.Field<TextBox>(fx.Main, "txt_Database").Text);
        }

        [Fact]
        public void ChangeDatabaseDialog_AfterAFailedConnect_CancelEndsTheAttempts()
        {
            // The six stored connection values are kept so they can be written back before any
            // assertion runs.
            string[] saved = { RelateFunctions.GetServerName(), RelateFunctions.GetDatabaseName(), RelateFunctions.GetDatabaseAuthenticationType(),
                               RelateFunctions.GetDatabaseUserName(), RelateFunctions.GetDatabasePassword(), RelateFunctions.GetNetworkProtocol() };
            Timer pass = StartFixture.Field<Timer>(fx.Main, "RemTimer");
            bool passOn = pass.Enabled;
            pass.Enabled = false;   // no alert pass while the shared connection points nowhere
            // The comma form gives host and port to the SQL client, here port 1.
            RelateFunctions.SetServerName("127.0.0.1,1");   // no server answers
            RelateFunctions.SetDatabaseName("RelateCRM");
            RelateFunctions.SetDatabaseAuthenticationType("SQL Server Authentication");
            int shown = 0;
            Form last = null;
            // A Forms timer ticks through the message loop that the modal dialog runs, so the
            // handler acts while GetData waits on the dialog.
            Timer user = new Timer { Interval = 200 };
            user.Tick += (s, e) =>
            {
                // Skipping the last handled dialog keeps one that is still closing from being
                // handled twice.
                Form f = Application.OpenForms.OfType<frm_ChangeDatabase>().FirstOrDefault(x => x.Visible && x != last);
                if (f == null) return;
                last = f;
                // The first dialog is cancelled. The second-dialog branch runs only if GetData
                // opens another one, which the assertion shown == 1 rules out.
                if (++shown == 1) { StartFixture.Click(f, "btn_Cancel_Click"); return; }
                EnterTheStandIn(f);   // a second dialog: the user enters the right server
                StartFixture.Click(f, "btn_Ok_Click");
            };
            user.Start();
            bool connected = (bool)StartFixture.Call(fx.Main, "GetData");
            // The timer is disposed before the restore, so it cannot act on a dialog the next
            // GetData might open.
            user.Dispose();
            RelateFunctions.SetServerName(saved[0]); RelateFunctions.SetDatabaseName(saved[1]); RelateFunctions.SetDatabaseAuthenticationType(saved[2]);
            RelateFunctions.SetDatabaseUserName(saved[3]); RelateFunctions.SetDatabasePassword(saved[4]); RelateFunctions.SetNetworkProtocol(saved[5]);
            // The assertions come after the restore and this reconnect, so a failing one does not
            // leave the shared frmMain on a dead server.
            Assert.True((bool)StartFixture.Call(fx.Main, "GetData"));   // the shared connection is set again
            pass.Enabled = passOn;
            Assert.Equal(1, shown);
            Assert.False(connected);
        }

        [Fact]
        public void MailSettingsDialog_AfterAFailedConnect_SavesThePort_AndThePassesGoOn()
        {
            // The original port is saved so the dialog can write it back.
            object port = StartFixture.Sql("SELECT SMTPPort FROM MailSettings WHERE StaffID = 0");
            StartFixture.Sql("UPDATE MailSettings SET SMTPPort = 1 WHERE StaffID = 0");   // no server answers
            Timer user = new Timer { Interval = 200 };
            user.Tick += (s, e) =>
            {
                // The timer stops first, so the handler runs only once while the dialog stays open
                // through both OK clicks.
                user.Stop();
                Form f = Application.OpenForms.OfType<frm_DefaultMailSettings>().First();
                NumericUpDown nud = StartFixture.Field<NumericUpDown>(f, "nud_SMTPPort");
                nud.Value = nud.Maximum;   // the highest port the dialog offers is kept
                StartFixture.Click(f, "btn_OK_Click");
                // The first OK must already have stored the maximum port in the database.
                Assert.Equal(nud.Maximum, Convert.ToDecimal(StartFixture.Sql("SELECT SMTPPort FROM MailSettings WHERE StaffID = 0")));
                // The same dialog is then confirmed with the saved port.
                nud.Value = Convert.ToDecimal(port);
                StartFixture.Click(f, "btn_OK_Click");
            };
            user.Start();
            // TransferAll blocks in the mail-settings dialog until the timer handler confirms it.
            StartFixture.Call(fx.Main, "TransferAll");
            user.Dispose();
            Assert.Equal(port, StartFixture.Sql("SELECT SMTPPort FROM MailSettings WHERE StaffID = 0"));
            Assert.True(StartFixture.Field<Timer>(fx.Main, "RemTimer").Enabled);
        }

        [Fact]
        public void ChangeDatabase_ListsDrawTheirChoices()
        {
            using (frm_ChangeDatabase f = new frm_ChangeDatabase("", ""))
                foreach (string name in new[] { "cmb_Authentication", "cmb_Protocol" })
                {
                    ComboBox cmb = StartFixture.Field<ComboBox>(f, name);   // HandleDrawItem is how Mono draws one row of the open list
                    using (Bitmap b = new Bitmap(cmb.Width, cmb.ItemHeight))
                    {
                        // Index 1 asks for the list's second row, drawn into a bitmap one row
                        // high.
                        using (Graphics g = Graphics.FromImage(b))
                            cmb.GetType().GetMethod("HandleDrawItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cmb, new object[] { new DrawItemEventArgs(g, cmb.Font, new Rectangle(0, 0, b.Width, b.Height), 1, DrawItemState.None) });
                        // The loop counts the pixels darker than mid-brightness, and each list
                        // must give at least one.
                        int ink = 0;
                        for (int x = 0; x < b.Width; x++)
                            for (int y = 0; y < b.Height; y++)
                                if (b.GetPixel(x, y).GetBrightness() < 0.5) ink++;
                        Assert.True(ink > 0, name);
                    }
                }
        }

        [Fact]
        public void SetPath_StoresTheWorkingFolder()
        {
            // The stored working folder is restored in finally, even when an assertion fails.
            string saved = RelateFunctions.GetPath("LOC");
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "am-setpath")).FullName;
            try
            {
                // The program runs as its own process under mono from the temporary folder and is
                // given up to a minute to finish.
                ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlertManager.exe") + "\" setpath here") { WorkingDirectory = dir, UseShellExecute = false };
                Process.Start(psi).WaitForExit(60000);
                // The expected value is compared without a trailing slash.
                Assert.Equal(dir.TrimEnd('/'), RelateFunctions.GetPath("LOC"));
                string alone = Path.Combine(dir, "alone");
                if (Directory.Exists(alone)) Directory.Delete(alone, true);   // no settings from an earlier run
                alone = Directory.CreateDirectory(alone).FullName;
                // The second run uses plain setpath, without here.
                psi.Arguments = psi.Arguments.Replace(" setpath here", " setpath");
                psi.WorkingDirectory = alone;
                psi.EnvironmentVariables["XDG_CONFIG_HOME"] = alone;   // this start keeps its settings there
                // A run still going after a minute is killed so the test can read what it wrote.
                using (Process p = Process.Start(psi))
                    if (!p.WaitForExit(60000)) p.Kill();
                // The folder must appear as an element's whole text, between > and <.
                Assert.Contains(">" + alone.TrimEnd('/') + "<", File.ReadAllText(Path.Combine(alone, "Relate", "AlertManager.settings.xml")));
            }
            finally { RelateFunctions.SetSetting(RelateFunctions.strAlertManagerKey, "LOC", saved); }
        }

        [Fact]
        public void Tray_ShowHideOkCancelShutdown()
        {
            // This frmMain is not in a using block, because the Shutdown handler must dispose it
            // itself.
            frmMain main = StartFixture.StartProgram();
            StartFixture.Click(main, "Show_Click");
            Assert.True(main.Visible);
            StartFixture.Click(main, "Hide_Click");
            Assert.False(main.Visible);
            foreach (string button in new[] { "btn_OK_Click", "btn_Cancel_Click" })
            {
                // The width is reset to 0 before each show, so the assertion proves the OK or
                // Cancel handler wrote the form's current width back.
                RelateFunctions.SetSetting(RelateFunctions.strAlertManagerKey + @"\FormDimensions\frmMain", "Width", "0");
                StartFixture.Click(main, "Show_Click");
                StartFixture.Click(main, button);
                Assert.False(main.Visible);
                Assert.Equal(main.Width.ToString(), RelateFunctions.GetSetting(RelateFunctions.strAlertManagerKey + @"\FormDimensions\frmMain", "Width"));
            }
            StartFixture.Click(main, "btn_Shutdown_Click");
            Assert.True(main.IsDisposed);
        }
    }
}

using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The alert tests and the start tests share the program's settings rows and stored settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlertManager.Tests
{
    // The program started as Program.Main does (StartFixture: netDumbster SMTP server, sender account), and
    // the SMS gateway stand-in (stubs/SmsGateway/smsgateway.py) on a free port, recording to a file.
    public class AlertFixture : IDisposable
    {
        public readonly StartFixture Start;
        public readonly string SmsFile = Path.GetTempFileName();
        public readonly string Gateway;
        private readonly Process gw;

        public AlertFixture()
        {
            World.Sql("DELETE FROM AlertManagerSettings");   // a quiet start: each test chooses its section
            Start = new StartFixture();
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            gw = Process.Start(new ProcessStartInfo("/usr/bin/python3", "\"" + Path.Combine(StartFixture.Dir, "../stubs/SmsGateway/smsgateway.py") + "\" " + port + " \"" + SmsFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            if (gw.StandardOutput.ReadLine() == null) throw new InvalidOperationException(gw.StandardError.ReadToEnd());   // it prints once it listens
            Gateway = "http://127.0.0.1:" + port + "/sendmsg";
        }

        public void Dispose()
        {
            gw.Kill();
            Start.Dispose();
            World.Sql("DELETE FROM AlertManagerSettings");
        }
    }

    // A partner, a manager and a staff member (e-mail and mobile each), a client and a job over their fees
    // and WIP budgets, this week's diary task, deadline, credit-control follow-up and unbilled quote, and
    // 12 of the staff member's 40 accountable units posted this week.
    public class World : IDisposable
    {
        public readonly string T = Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly int P, M, S, C, J;
        public string Client => "AMT Client " + T;
        public string Mail(char who) => who + T + "@example.com";
        public string Phone(char who) => "07" + "pms".IndexOf(who) + Convert.ToUInt32(T, 16).ToString().PadLeft(10, '0');

        public World()
        {
            P = Id("INSERT INTO Staff (Name, FirstName, Email1, Phone1, AccUnits, PartnerID, ManagerID) VALUES (@p0, @p0, @p1, @p2, 40, 0, 0)", "AMT Partner " + T, Mail('p'), Phone('p'));
            M = Id("INSERT INTO Staff (Name, FirstName, Email1, Phone1, AccUnits, PartnerID, ManagerID) VALUES (@p0, @p0, @p1, @p2, 40, 0, 0)", "AMT Manager " + T, Mail('m'), Phone('m'));
            S = Id("INSERT INTO Staff (Name, FirstName, Email1, Phone1, AccUnits, PartnerID, ManagerID) VALUES (@p0, @p0, @p1, @p2, 40, @p3, @p4)", "AMT Staff " + T, Mail('s'), Phone('s'), P, M);
            C = Id("INSERT INTO Client (NameID, PartnerID, ManagerID, FeesBudget, FeesBalance, WIPBudget, WIPBalance) VALUES (@p0, @p1, @p2, 1000, 1500, 2000, 2600)", Id("INSERT INTO Name (Name) VALUES (@p0)", Client), P, M);
            J = Id("INSERT INTO Job (Name, ClientID, PartnerID, ManagerID, FeesBudget, FeesBalance, WIPBudget, WIPBalance) VALUES (@p0, @p1, @p2, @p3, 500, 800, 700, 950)", "AMT Job " + T, C, P, M);
            DateTime late = DateTime.Today.AddHours(23).AddMinutes(59);
            Sql("INSERT INTO WIP (StaffID, TranType, TranDate, Units) VALUES (@p0, 'Time', @p1, 12)", S, DateTime.Now);
            Sql("INSERT INTO Task (TaskType, ClientID, StartDateTime, TaskStatus, StaffID, AssignToID, TaskDesc) VALUES ('Meeting', @p0, @p1, 'Open', @p2, @p2, @p3)", C, late, S, "Review " + T);
            int d = Id("INSERT INTO DefineDeadlineDates (DescriptionDate) VALUES (@p0)", DateTime.Today);
            int ds = Id("INSERT INTO DeadlineStatus (Description) VALUES ('Outstanding')");
            Sql("INSERT INTO ClientDeadlineDates (ClientID, DateDescID, DeadlineDate, StaffID, StatusID) VALUES (@p0, @p1, @p2, @p3, @p4)", C, d, DateTime.Today, S, ds);
            Sql("INSERT INTO ClientDeadlineDateSetup (ClientID, DateID, Applicable) VALUES (@p0, @p1, 'Yes')", C, d);
            int ct = Id("INSERT INTO CommType (Description) VALUES ('Credit Control')"), cs = Id("INSERT INTO CommStatus (Description) VALUES ('Open')");
            Sql("INSERT INTO Communication (ClientID, CommType, CallTypeID, StatusID, FollowupDate) VALUES (@p0, 'Phone', @p1, @p2, @p3)", C, ct, cs, late.AddHours(-1));
            Sql("INSERT INTO Quote (ClientID, QuoteDate, Amount) VALUES (@p0, @p1, 1200)", C, DateTime.Today);
        }

        public void Dispose()
        {
            foreach (string t in new[] { "AlertData", "Task", "ClientDeadlineDates", "ClientDeadlineDateSetup", "Communication", "Quote", "Job" })
                Sql("DELETE FROM " + t + " WHERE ClientID = @p0", C);
            foreach (string t in new[] { "WIP", "TimesheetAlertData" })
                Sql("DELETE FROM " + t + " WHERE StaffID IN (@p0, @p1, @p2)", P, M, S);
            Sql("DELETE FROM Staff WHERE ID IN (@p0, @p1, @p2)", P, M, S);
            Sql("DELETE FROM Client WHERE ID = @p0", C);
            Sql("DELETE FROM Name WHERE Name = @p0", Client);
        }

        public static object Sql(string sql, params object[] args)
        {
            using (SqlConnection c = new SqlConnection(StartFixture.Conn))
            {
                c.Open();
                SqlCommand cmd = new SqlCommand(sql, c);
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                return cmd.ExecuteScalar();
            }
        }

        // The shared database holds other programs' rows: NULL partner/manager/staff/client ids get the 0 that
        // the product's own classes write, ids of rows deleted since point at the ID 0 placeholder rows that a
        // RelateCRM database keeps, as the pass reads these ids with Convert.ToInt32 through its joins.
        public static void Normalise()
        {
            Sql("IF NOT EXISTS (SELECT * FROM Client WHERE ID = 0) INSERT INTO Client (ID, PartnerID, ManagerID) VALUES (0, 0, 0)");
            Sql("IF NOT EXISTS (SELECT * FROM Staff WHERE ID = 0) INSERT INTO Staff (ID, PartnerID, ManagerID) VALUES (0, 0, 0)");
            foreach (string t in new[] { "Staff.PartnerID", "Staff.ManagerID", "Client.PartnerID", "Client.ManagerID", "Job.PartnerID", "Job.ManagerID", "Task.AssignToID", "Task.StaffID:Staff",
                "Task.ClientID", "ClientDeadlineDates.StaffID:Staff", "Quote.ClientID:Client", "Communication.ClientID:Client" })
            {
                string[] c = t.Split('.', ':');
                Sql("UPDATE " + c[0] + " SET " + c[1] + " = 0 WHERE " + c[1] + " IS NULL" + (c.Length > 2 ? " OR " + c[1] + " NOT IN (SELECT ID FROM " + c[2] + ")" : ""));
            }
        }

        public static int Id(string sql, params object[] args) => Convert.ToInt32(Sql(sql + " SELECT @@IDENTITY", args));

        // One settings row for one section (all others off); each recipient gets "Daily", "Weekly",
        // "Just Once" or null (off), by e-mail and SMS unless told otherwise.
        public static void Settings(string section, string staff, string partner, string manager, string email = "Yes", string sms = "Yes")
        {
            Sql("DELETE FROM AlertManagerSettings");
            Sql("INSERT INTO AlertManagerSettings (Section, Active, Staff, EMail, SMS, Frequency, Partner, EMailPartner, SMSPartner, FrequencyPartner, Manager, EMailManager, SMSManager, FrequencyManager, ExtraEmail) " +
                "VALUES (@p0, 'Yes', @p1, @p4, @p5, @p6, @p2, @p4, @p5, @p7, @p3, @p4, @p5, @p8, '')", section,
                staff == null ? "No" : "Yes", partner == null ? "No" : "Yes", manager == null ? "No" : "Yes", email, sms, staff ?? "", partner ?? "", manager ?? "");
        }
    }

    public class AlertSectionTests : IClassFixture<AlertFixture>, IDisposable
    {
        private readonly AlertFixture fx;
        private readonly World w = new World();

        public AlertSectionTests(AlertFixture fixture) { fx = fixture; }

        public void Dispose() => w.Dispose();

        // Other programs write the shared database meanwhile: a pass that met one of their NULL ids before
        // it sent anything (the ids are read first) goes again.
        private void Pass(string method = "TransferAll", params object[] args)
        {
            World.Sql("UPDATE MailSettings SET SMTPServer = '127.0.0.1', SMTPPort = @p0 WHERE StaffID = 0", fx.Start.Smtp.Configuration.Port);
            RelateCommon.Functions.RelateVariables.SMSGateway = fx.Gateway;
            fx.Start.Smtp.ClearReceivedEmail();
            File.WriteAllText(fx.SmsFile, "");
            for (int i = 0; ; i++)
            {
                World.Normalise();
                try { StartFixture.Call(fx.Start.Main, method, args); return; }
                catch (System.Reflection.TargetInvocationException e) when (i < 3 && e.InnerException is InvalidCastException) { }
            }
        }

        // One SMS pass to partners and managers, called straight so that the NULL ids a test made stay NULL.
        private void SmsPassKeepingNulls(string method)
        {
            RelateCommon.Functions.RelateVariables.SMSGateway = fx.Gateway;
            File.WriteAllText(fx.SmsFile, "");
            StartFixture.Call(fx.Start.Main, method, "Yes", "Yes", "", "No", "Yes");
        }

        private bool Mailed(char who, string text) => fx.Start.Smtp.ReceivedEmail.Any(m => m.ToAddresses.Any(a => a.Address == w.Mail(who)) && (m.Subject + m.MessageParts[0].BodyData).Contains(text));

        private bool Texted(char who, string text) => File.ReadAllLines(fx.SmsFile).Any(l => l.Contains("\"to\": \"" + w.Phone(who) + "\"") && l.Contains(text));

        private void Delivered(string who, string text)
        {
            foreach (char r in who)
            {
                Assert.True(Mailed(r, text), "e-mail to " + r + " about " + text);
                Assert.True(Texted(r, text), "SMS to " + r + " about " + text);
            }
        }

        [Fact]
        public void Timesheet_ShortfallGoesToStaffPartnerAndManager()
        {
            World.Settings("Timesheet", "Just Once", "Just Once", "Just Once");
            Pass();
            Assert.True(Mailed('s', "another 28 Hrs") && Texted('s', "another 28 Hrs"));
            Delivered("pm", "AMT Staff " + w.T + " has posted 12 Hrs");
        }

        [Fact]
        public void Diary_TaskGoesToStaffPartnerAndManager()
        {
            World.Settings("Diary", "Just Once", "Just Once", "Just Once");
            Pass();
            Delivered("spm", "Review " + w.T);
        }

        // The task of the staff member, assigned to the manager: it goes to the staff member's partner and manager,
        // under whom the pass groups it, about the staff member.
        [Fact]
        public void Diary_TaskAssignedToAnother_GoesToItsStaffMembersPartnerAndManager()
        {
            World.Settings("Diary", "Just Once", "Just Once", "Just Once");
            World.Sql("UPDATE Task SET AssignToID = @p0 WHERE ClientID = @p1", w.M, w.C);
            Pass();
            Delivered("pm", "AMT Staff " + w.T + " has an upcoming Meeting Review " + w.T);
        }

        [Fact]
        public void Deadlines_OutstandingDeadlineGoesToStaffPartnerAndManager()
        {
            World.Settings("Deadlines", "Just Once", "Just Once", "Just Once");
            Pass();
            Delivered("spm", w.Client);
        }

        [Fact]
        public void ClientFeesBudget_OverrunGoesToPartnerAndManager()
        {
            World.Settings("FeesBudget", null, "Just Once", "Just Once");
            Pass();
            Delivered("pm", w.Client + " has a Fees Balance of 1500");
        }

        [Fact]
        public void JobFeesBudget_OverrunGoesToPartnerAndManager()
        {
            World.Settings("JobFeesBudget", null, "Just Once", "Just Once");
            Pass();
            Delivered("pm", "AMT Job " + w.T);
            Assert.True(Texted('p', "Fees Balance of 800"));
        }

        [Fact]
        public void ClientWIPBudget_OverrunGoesToPartnerAndManager()
        {
            World.Settings("WIPBudget", null, "Just Once", "Just Once");
            Pass();
            Delivered("pm", w.Client + " has a WIP Balance of 2600");
        }

        [Fact]
        public void JobWIPBudget_OverrunGoesToPartnerAndManager()
        {
            World.Settings("JobWIPBudget", null, "Just Once", "Just Once");
            Pass();
            Delivered("pm", "AMT Job " + w.T);
            Assert.True(Texted('m', "WIP Balance of 950"));
        }

        [Fact]
        public void CreditControl_FollowUpGoesToPartnerAndManager()
        {
            World.Settings("Credit Control", null, "Just Once", "Just Once");
            Pass();
            Delivered("pm", w.Client);
        }

        [Fact]
        public void Quotes_UnbilledQuoteGoesToPartnerAndManager()
        {
            World.Settings("Quotes", null, "Just Once", "Just Once");
            Pass();
            Delivered("pm", w.Client + " has a Quotation of 1200");
        }

        // A second quote on a client with no partner, kept by the left joins: its NULL PartnerID means no
        // partner, and the run goes on. Called straight, as Pass would make the NULL a 0.
        [Fact]
        public void Quotes_ClientWithNoPartner_DoesNotStopTheRun()
        {
            int c2 = World.Id("INSERT INTO Client (NameID, PartnerID, ManagerID) VALUES (@p0, NULL, @p1)", World.Sql("SELECT NameID FROM Client WHERE ID = @p0", w.C), w.M);
            World.Sql("INSERT INTO Quote (ClientID, QuoteDate, Amount) VALUES (@p0, @p1, 300)", c2, DateTime.Today);
            try
            {
                SmsPassKeepingNulls("FetchQuotesJustOnce");
                Assert.True(Texted('p', "Quotation of 1200") && Texted('m', "Quotation of 1200") && Texted('m', "Quotation of 300"));
            }
            finally
            {
                World.Sql("DELETE FROM AlertData WHERE ClientID = @p0 DELETE FROM Quote WHERE ClientID = @p0 DELETE FROM Client WHERE ID = @p0", c2);
            }
        }

        // A second follow-up on a client with no manager, kept by the left join to Client: its NULL ManagerID
        // means no manager, and the run goes on. Called straight, as Pass would make the NULL a 0.
        [Fact]
        public void CreditControl_ClientWithNoManager_DoesNotStopTheRun()
        {
            int n2 = World.Id("INSERT INTO Name (Name) VALUES (@p0)", w.Client + " B");
            int c2 = World.Id("INSERT INTO Client (NameID, PartnerID, ManagerID) VALUES (@p0, @p1, NULL)", n2, w.P);
            World.Sql("INSERT INTO Communication (ClientID, CommType, CallTypeID, StatusID, FollowupDate) SELECT @p0, CommType, CallTypeID, StatusID, FollowupDate FROM Communication WHERE ClientID = @p1", c2, w.C);
            try
            {
                SmsPassKeepingNulls("FetchCreditControlDataJustOnce");
                Assert.True(Texted('p', w.Client + " on") && Texted('p', w.Client + " B on") && Texted('m', w.Client + " on"));
            }
            finally
            {
                World.Sql("DELETE FROM AlertData WHERE ClientID = @p0 DELETE FROM Communication WHERE ClientID = @p0 DELETE FROM Client WHERE ID = @p0 DELETE FROM Name WHERE ID = @p1", c2, n2);
            }
        }

        // A second task with no staff member, kept by the left join to Staff: its NULL PartnerID and ManagerID
        // mean no one, and the run goes on. Called straight, as Pass would make the NULLs 0.
        [Theory]
        [InlineData("FetchDiaryDataOnce")]
        [InlineData("FetchDiaryData")]
        public void Diary_TaskWithNoStaff_DoesNotStopTheRun(string pass)
        {
            World.Sql("INSERT INTO Task (TaskType, ClientID, StartDateTime, TaskStatus, TaskDesc) SELECT TaskType, ClientID, StartDateTime, TaskStatus, 'Other' FROM Task WHERE ClientID = @p0", w.C);
            SmsPassKeepingNulls(pass);
            Assert.True(Texted('p', "Review " + w.T) && Texted('m', "Review " + w.T));
        }

        // A second deadline with no staff member, kept by the left join to Staff: its NULL PartnerID and ManagerID
        // mean no one, and the run goes on. Called straight, as Pass would make the NULLs 0.
        [Theory]
        [InlineData("FetchDeadLineDataJustOnce")]
        [InlineData("FetchDeadLineData")]
        public void Deadlines_DeadlineWithNoStaff_DoesNotStopTheRun(string pass)
        {
            World.Sql("INSERT INTO ClientDeadlineDates (ClientID, DateDescID, DeadlineDate, StatusID) SELECT ClientID, DateDescID, DeadlineDate, StatusID FROM ClientDeadlineDates WHERE ClientID = @p0", w.C);
            SmsPassKeepingNulls(pass);
            Assert.True(Texted('p', w.Client) && Texted('m', w.Client));
        }

        // Partner and manager on, and no partner: what the manager was sent is recorded under the type the next run
        // leaves out, so that run is silent.
        [Theory]
        [InlineData("FetchCreditControlDataJustOnce")]
        [InlineData("FetchDiaryDataOnce")]
        [InlineData("FetchDeadLineDataJustOnce")]
        public void JustOnce_NoPartner_ManagerIsNotAlertedAgain(string pass)
        {
            World.Sql("UPDATE Client SET PartnerID = 0 WHERE ID = @p0 UPDATE Staff SET PartnerID = 0 WHERE ID = @p1", w.C, w.S);
            SmsPassKeepingNulls(pass);
            Assert.True(Texted('m', w.T));
            SmsPassKeepingNulls(pass);
            Assert.False(Texted('m', w.T));
        }

        // Two quotes of one client, one part billed (300.10 less 0.20): AlertData keeps the client's rounded
        // difference, so the next run is silent.
        [Fact]
        public void Quotes_JustOnce_TwoQuotesOfOneClient_AreNotAlertedAgain()
        {
            int q = World.Id("INSERT INTO Quote (ClientID, QuoteDate, Amount) VALUES (@p0, @p1, 300.10)", w.C, DateTime.Today);
            int j = World.Id("INSERT INTO Journal (NetAmount) VALUES (0.20)");
            World.Sql("INSERT INTO QuoteLink (QuoteID, JournalID) VALUES (@p0, @p1)", q, j);
            try
            {
                SmsPassKeepingNulls("FetchQuotesJustOnce");
                Assert.True(Texted('p', w.Client));
                SmsPassKeepingNulls("FetchQuotesJustOnce");
                Assert.False(Texted('p', w.Client));
            }
            finally
            {
                World.Sql("DELETE FROM QuoteLink WHERE QuoteID = @p0 DELETE FROM Journal WHERE ID = @p1", q, j);
            }
        }

        // Just once: AlertData keeps the overrun sent, so the next pass is silent until the overrun changes.
        [Fact]
        public void JustOnce_AlertDataStopsTheRepeat_UntilTheAmountChanges()
        {
            World.Settings("FeesBudget", null, "Just Once", null);
            Pass();
            Assert.True(Mailed('p', w.Client));
            Assert.Equal(500.0, Convert.ToDouble(World.Sql("SELECT AmountDue FROM AlertData WHERE Section = 'FeesBudget' AND ClientID = @p0 AND SendTo = 'Partner'", w.C)));
            Pass();
            Assert.False(Mailed('p', w.Client) || Texted('p', w.Client));
            World.Sql("UPDATE Client SET FeesBalance = 1700 WHERE ID = @p0", w.C);
            Pass();
            Assert.True(Mailed('p', "Fees Balance of 1700") && Texted('p', "Fees Balance of 1700"));
        }

        // Just once for diary tasks and timesheets: AlertData by task, TimesheetAlertData by staff and week.
        [Fact]
        public void JustOnce_DiaryAndTimesheet_AreRecordedAndNotRepeated()
        {
            World.Settings("Diary", "Just Once", null, null);
            Pass();
            Assert.True(Mailed('s', "Review " + w.T));
            Assert.Equal(1, Convert.ToInt32(World.Sql("SELECT COUNT(*) FROM AlertData WHERE Section = 'Diary' AND SendTo = 'Staff' AND ClientID = @p0", w.C)));
            Pass();
            Assert.False(Mailed('s', "Review " + w.T));
            World.Settings("Timesheet", "Just Once", null, null);
            Pass();
            Assert.True(Texted('s', "another 28 Hrs"));
            Assert.Equal(28.0, Convert.ToDouble(World.Sql("SELECT Outstanding FROM TimesheetAlertData WHERE StaffID = @p0 AND SendTo = 'Staff'", w.S)));
            Pass();
            Assert.False(Mailed('s', "Hrs") || Texted('s', "Hrs"));
        }

        // Daily alerts go between 00:01 and 00:30, weekly ones then on Mondays, each once per window;
        // the section's own method (what the window lets through) sends on every call.
        [Fact]
        public void DailyAndWeekly_GoOnlyInTheirWindow_TheSectionMethodSendsEachTime()
        {
            DateTime now = DateTime.Now;
            bool daily = now.Hour == 0 && now.Minute >= 1 && now.Minute <= 30, weekly = daily && now.DayOfWeek == DayOfWeek.Monday;
            World.Settings("WIPBudget", null, "Daily", "Weekly");
            Pass();
            Assert.Equal(daily, Mailed('p', w.Client));
            Assert.Equal(weekly, Mailed('m', w.Client));
            Assert.False((bool)StartFixture.Call(fx.Start.Main, "boolSendDaily", "WIPBudget", "Partner"));   // sent already, or window shut
            for (int i = 0; i < 2; i++)
            {
                Pass("FetchClientWIPData", "Yes", "", "", "Yes", "Yes");
                Assert.True(Mailed('p', w.Client + " has a WIP Balance") && Texted('p', w.Client));
            }
        }

        // A pass that throws (here on a staff member's NULL PartnerID) leaves the timer on for the next tick.
        [Fact]
        public void TimerTick_PassThatThrows_LeavesTheTimerOn()
        {
            World.Sql("UPDATE MailSettings SET SMTPServer = '127.0.0.1', SMTPPort = @p0 WHERE StaffID = 0 UPDATE Staff SET PartnerID = NULL WHERE ID = @p1", fx.Start.Smtp.Configuration.Port, w.S);
            World.Settings("Timesheet", null, "Just Once", null);
            Assert.Throws<System.Reflection.TargetInvocationException>(() => StartFixture.Click(fx.Start.Main, "RemTimer_Tick"));
            Assert.True(StartFixture.Field<System.Windows.Forms.Timer>(fx.Start.Main, "RemTimer").Enabled);
        }

        // The settings choose the recipients and the channels.
        [Fact]
        public void Recipients_AndChannels_FollowTheSettings()
        {
            World.Settings("Quotes", null, null, "Just Once", email: "No");
            Pass();
            Assert.True(Texted('m', w.Client));
            Assert.False(Mailed('m', w.Client) || Mailed('p', w.Client) || Texted('p', w.Client));
            World.Settings("Deadlines", null, "Just Once", null, sms: "No");
            Pass();
            Assert.True(Mailed('p', w.Client));
            Assert.False(Texted('p', w.Client) || Mailed('s', w.Client) || Mailed('m', w.Client));
        }
    }
}

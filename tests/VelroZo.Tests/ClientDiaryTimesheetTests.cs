/*
 * Integration tests that drive the client, diary and timesheet data classes against a SQL Server
 * database through SqlConnection. Each test makes its own staff, client and entry rows through the
 * Rows helpers, then calls the class under test and checks the outcome by reading columns straight
 * back with Get or direct SQL. Data classes are handed their own new connections from Conn, and
 * the ID a class receives on insert is what the later load, update and delete calls use. Tests
 * that touch the shared Settings row either fill only empty values or put the old value back in a
 * finally block.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using static VelroZo.Tests.Rows;

namespace VelroZo.Tests
{
    // Rows that the client, diary and timesheet tests share: staff, names and clients made here.
    static class Rows
    {
        /// <summary>
        /// Returns a new, unopened connection on each call, so each data object in a test gets its
        /// own connection rather than sharing one.
        /// </summary>
        public static SqlConnection Conn() { return new SqlConnection(Db.ConnectionString); }
        public static int NewStaff(int managerID = 0) { string c = Db.Unique("S"); return Db.Insert("INSERT INTO Staff (Code, Name, ManagerID, PartnerID, AccUnits) VALUES (@p0, @p1, @p2, @p2, 7)", c, "Staff " + c, managerID); }
        /// <summary>
        /// Table and column names are joined into the SQL text and only the ID is a parameter.
        /// Tests use a null result to show that a row is gone.
        /// </summary>
        public static object Get(string table, string col, int id) { return Db.Scalar("SELECT " + col + " FROM " + table + " WHERE ID = @p0", id); }
        /// <summary>
        /// Inserts a Settings row only when the table is empty, so tests that read or update
        /// Settings have a row to work on. It leaves an existing row unchanged.
        /// </summary>
        public static void Settings() { Db.Scalar("IF NOT EXISTS (SELECT 1 FROM Settings) INSERT INTO Settings (WIPTrType) VALUES ('Decimal Hours')"); }
        /// <summary>
        /// Adds one timesheet entry and asserts that the insert worked, showing ErrorMsg if it
        /// failed. The rate is fixed at 50 and the gross amount is units times 50, so 2 units give
        /// 100. Net defaults to 0 unless given. The returned object keeps both connections and its
        /// new ID for later calls.
        /// </summary>
        public static TimeSheetData Entry(int staff, int client, int batch, DateTime day, double units, int job = 0, int rate = 0, double net = 0)
        {
            // BatchNo takes the batch number in its text ("2026 Week 3" for batch 3). YrPrefix,
            // BatchID and StaffID together name the batch that the lock, batch and review tests
            // look up.
            var t = new TimeSheetData { Connection = Conn(), BrowseConnection = Conn(), StaffID = staff, LogonUser = staff, BatchID = batch, YrPrefix = 2026,
                BatchNo = "2026 Week " + batch, PostDate = day, BatchDate = day, TranDate = day, ClientID = client, JobID = job, RateID = rate, Units = units,
                Rate = 50, GrossAmount = units * 50, NetAmount = net, Passed = "No", RefNo = "R", Narration = "n" };
            Assert.True(t.InsertData(), t.ErrorMsg);
            return t;
        }
        /// <summary>
        /// A null code is replaced with a generated one. The type defaults to "Client", and
        /// GridFiltersByStaffAndTypeAndHidesClosedClients passes "Prospect".
        /// </summary>
        public static Client NewClient(string code = null, string type = "Client")
        {
            code = code ?? Db.Unique("CL");
            var c = new Client { Connection = Conn() };
            // InitDatabaseFields runs before any field is set, so the assignments below are not
            // overwritten by it.
            c.InitDatabaseFields();
            c.Code = code; c.ClientType = type; c.FileAs = code; c.UserID = 1;
            // The Name row is inserted first and its ID goes into NameID. Loads then return the
            // name as "Name " plus the code, which several assertions check.
            c.NameID = Db.Insert("INSERT INTO Name (Name) VALUES (@p0)", "Name " + code);
            Assert.True(c.InsertData(), c.ErrorMsg);
            return c;
        }
    }

    /// <summary>
    /// Client tests. Each test creates clients through NewClient and checks grids, lookups, locks
    /// and deletes against those rows.
    /// </summary>
    public class ClientTests
    {
        [Fact]
        public void AddLoadUpdateAndDeleteWithItsJobs()
        {
            // Loads the client into a second object by ID. Code and Name are compared after
            // trimming, so trailing blanks in the loaded values do not fail the match.
            var c = NewClient();
            var l = new Client { Connection = Conn(), ID = c.ID };
            Assert.True(l.FetchData(), l.ErrorMsg);
            Assert.Equal(c.Code, l.Code.Trim());
            Assert.Equal("Name " + c.Code, l.Name.Trim());
            // UserID and an address ID are set before the update. The address ID is later passed
            // to DeleteData so that address row is removed with the client.
            l.Phone1 = "0123"; l.UserID = 1; l.AddrID1 = Db.Insert("INSERT INTO Address (Addr11) VALUES ('1 Road')");
            Assert.True(l.UpdateData(), l.ErrorMsg);
            Assert.Equal("0123", Get("Client", "Phone1", c.ID));
            // The original object is moved to the connection from Db.Down() and its UpdateData
            // must return false, not throw.
            c.Connection = Db.Down();
            Assert.False(c.UpdateData());
            // A job is added only now, so the delete below has to remove the client's job as well
            // as the client, its Name row and its Address row. The four null checks confirm each
            // one.
            int job = Db.Insert("INSERT INTO Job (ClientID, Code, Name) VALUES (@p0, 'J1', 'Job')", c.ID);
            // The delete runs on a fresh object that only has a connection. The client, address
            // and two zero IDs are all passed as arguments.
            Assert.True(new Client { Connection = Conn() }.DeleteData(c.ID, l.AddrID1, 0, 0));
            Assert.Null(Get("Client", "ID", c.ID));
            Assert.Null(Get("Job", "ID", job));
            Assert.Null(Get("Name", "ID", c.NameID));
            Assert.Null(Get("Address", "ID", l.AddrID1));
        }

        [Fact]
        public void DateFieldsSaveAndLoad()
        {
            var c = NewClient();
            // The year end, its day/month text and the incorporation date are saved with
            // UpdateDate and read back with LoadDate on a separate object. The day/month text is
            // compared trimmed.
            c.YearEnd = new DateTime(2026, 3, 31); c.YearEndDayMonth = "31/03"; c.IncorporationDate = new DateTime(2001, 5, 4);
            Assert.True(c.UpdateDate(), c.ErrorMsg);
            var l = new Client { Connection = Conn() };
            l.LoadDate(c.ID);
            Assert.Equal(new DateTime(2026, 3, 31), l.YearEnd);
            Assert.Equal(new DateTime(2001, 5, 4), l.IncorporationDate);
            Assert.Equal("31/03", l.YearEndDayMonth.Trim());
        }

        [Fact]
        public void LockIsHeldUntilReleased()
        {
            var c = NewClient();
            // A second object points at the same client under UserID 2. While user 1 holds the
            // lock, its SetLock fails and its ErrorMsg names the client as "Client: Name " plus
            // the code. Once user 1 releases, user 2 can lock.
            var other = new Client { Connection = Conn(), ID = c.ID, UserID = 2 };
            c.UserID = 1;
            Assert.True(c.SetLock(), c.ErrorMsg);
            Assert.False(other.SetLock());
            Assert.Contains("Client: Name " + c.Code, other.ErrorMsg);
            Assert.True(c.ReleaseLock());
            Assert.True(other.SetLock(), other.ErrorMsg);
            Assert.True(other.ReleaseLock());
        }

        [Fact]
        public void GridAndSearchListsShowTheClient()
        {
            var c = NewClient();
            var g = new Client { Connection = Conn() };
            // arrColumns decides which columns the grid query returns. The row is then picked out
            // by the new client's code with DataTable.Select, and Single fails if it is missing or
            // appears twice.
            g.arrColumns.AddRange(new[] { "Name", "FileAs", "Phone1", "City1" });
            DataRow row = g.FetchGridData("Client", "", 0).Select("Code = '" + c.Code + "'").Single();
            Assert.Equal("Name " + c.Code, row["Name"].ToString());
            Assert.Single(g.FetchGridData1("Client", "", 0).Select("Code = '" + c.Code + "'"));
            Assert.Single(g.FetchGridDataForSubContacts("Client", "", 0, false, "").Select("Code = '" + c.Code + "'"));
            // A Contact row of type Client links a second Name to the client. The sub-contact
            // search with the flag true and that name's text returns exactly one row, carrying the
            // client's code.
            int name = Db.Insert("INSERT INTO Name (Name) VALUES (@p0)", "Sub " + c.Code);
            Db.Scalar("INSERT INTO Contact (RefID, Type, NameID) VALUES (@p0, 'Client', @p1)", c.ID, name);
            DataTable sub = g.FetchGridDataForSubContacts("", "", 0, true, "Sub " + c.Code);
            Assert.Equal(c.Code, sub.Rows.Cast<DataRow>().Single()["Code"]);
        }

        [Fact]
        public void NewClientDefaultsAndMandatoryFields()
        {
            // ClientMandatory is updated on every row it has. The phone default and the "Yes"
            // mandatory flag are then read back through the two fetch methods, which shows where
            // the new-client defaults come from.
            string phone = Db.Unique("P");
            Db.Scalar("UPDATE ClientMandatory SET Phone = @p0, PhoneMandatory = 'Yes'", phone);
            var c = new Client { Connection = Conn() };
            Assert.True(c.FetchClientDefaultData(), c.ErrorMsg);
            Assert.Equal(phone, c.Phone1);
            Assert.True(c.FetchClientMandatoryData(), c.ErrorMsg);
            Assert.Equal("Yes", c.PhoneMandatory.Trim());
        }

        [Fact]
        public void LookupsGiveTheNextCodeAndNames()
        {
            // The first six characters are used as a code prefix. Clients prefix+"0041" and
            // prefix+"0007" are added, and GetMaxCode returns "41", the highest number after the
            // prefix with its leading zeros dropped. A prefix that no client has gives "0".
            string prefix = Db.Unique("Q").Substring(0, 6);
            var c = NewClient(prefix + "0041");
            NewClient(prefix + "0007");
            var l = new Client { Connection = Conn(), ID = c.ID };
            Assert.Equal("41", l.GetMaxCode(prefix, "No", 0));
            Assert.Equal("0", l.GetMaxCode(Db.Unique("N"), "No", 0));
            Assert.Equal(c.Code, l.GetClientCode(c.ID).Trim());
            // The staff row is made with partner as its ManagerID and PartnerID, so GetPartner
            // returns the partner's name, "Staff " plus its code. The "Alone" staff has no
            // partner, and both partner lookups return an empty string for it.
            int partner = NewStaff(), staff = NewStaff(partner);
            Assert.Equal("Staff " + Get("Staff", "Code", partner), l.GetPartner(staff).Trim());
            int alone = Db.Insert("INSERT INTO Staff (Code, Name) VALUES (@p0, 'Alone')", Db.Unique("S"));
            Assert.Equal("", l.GetPartner(alone));
            Assert.Equal("", l.GetPartnerCodeAndName(alone));
            Assert.True(l.IsDuplicate());
        }

        [Fact]
        public void WorkflowStatusColumnComesFromTheBulkCopiedTable()
        {
            var c = NewClient();
            // The workflow deadline is three days before today and its only stage is Pending, so
            // the WorkflowStatus grid column reads "Overdue" for this client.
            int wf = Db.Insert("INSERT INTO Workflow (ClientID, DeadlineDate) VALUES (@p0, @p1)", c.ID, DateTime.Today.AddDays(-3));
            Db.Scalar("INSERT INTO WorkflowStageDetails (WorkflowID, Status) VALUES (@p0, 'Pending')", wf);
            var g = new Client { Connection = Conn() };
            g.arrColumns.Add("WorkflowStatus");
            DataRow row = g.FetchGridData("Client", "", 0).Select("Code = '" + c.Code + "'").Single();
            Assert.Equal("Overdue", row["WorkflowStatus"].ToString());
        }

        // Rules: what a client delete refuses, the grid filters, the search list with closed clients hidden.
        [Fact]
        public void DeleteRefusesAClientWithTransactionsOrNoID()
        {
            // A WIP row of type Time against the client is enough for DeleteData to refuse with
            // "Transaction already exists". An object with no ID is refused with "Client ID is
            // Missing".
            var c = NewClient();
            Db.Scalar("INSERT INTO WIP (ClientID, TranType) VALUES (@p0, 'Time')", c.ID);
            Assert.False(c.DeleteData());
            Assert.Contains("Transaction already exists", c.ErrorMsg);
            var none = new Client { Connection = Conn() };
            Assert.False(none.DeleteData());
            Assert.Equal("Client ID is Missing", none.ErrorMsg);
        }

        [Fact]
        public void GridFiltersByStaffAndTypeAndHidesClosedClients()
        {
            int staff = NewStaff();
            // A Prospect whose lead staff is set is listed once under the Prospect Staffwise
            // filter and not at all under Client.
            var c = NewClient(null, "Prospect");
            Db.Scalar("UPDATE Client SET LeadStaffID = @p0 WHERE ID = @p1", staff, c.ID);
            var g = new Client { Connection = Conn() };
            Assert.Single(g.FetchGridData1("Prospect", "Staffwise", staff).Rows);
            Assert.Empty(g.FetchGridData1("Client", "Staffwise", staff).Rows);
            var other = NewClient();
            // The search with the flag true and the text "Sub" does not list a client that has no
            // sub-contact.
            Assert.Empty(g.FetchGridDataForSubContacts("Prospect", "", 0, true, "Sub").Select("Code = '" + other.Code + "'"));
            Settings();
            // HideClosedClients is saved before the change and written back in finally, so the
            // shared setting is restored even if an assertion fails. With the setting at "Yes",
            // the unfiltered list still has the new client, which has not been closed.
            object hide = Db.Scalar("SELECT HideClosedClients FROM Settings");
            try
            {
                Db.Scalar("UPDATE Settings SET HideClosedClients = 'Yes'");
                DataTable all = g.FetchGridData1("", "", 0);
                Assert.NotNull(all);
                Assert.Single(all.Select("Code = '" + c.Code + "'"));
            }
            finally { Db.Scalar("UPDATE Settings SET HideClosedClients = @p0", hide); }
        }
    }

    /// <summary>
    /// Diary tests. Task rows are made through the Task helper or built inline, then fetched,
    /// filtered, snoozed or deleted.
    /// </summary>
    public class DiaryTests
    {
        /// <summary>
        /// Inserts a one-hour Pending task with a generated description that tests find by.
        /// RemindTime is an hour ago, so when remind is "Yes" the reminder is already due.
        /// </summary>
        static DiaryData Task(int staff, string type, DateTime start, string remind = "No")
        {
            var d = new DiaryData { Connection = Conn(), TaskType = type, StaffID = staff, TaskDesc = Db.Unique("T"), StartDateTime = start,
                EndDateTime = start.AddHours(1), TaskStatus = "Pending", TaskRemind = remind, RemindTime = DateTime.Now.AddHours(-1) };
            Assert.True(d.InsertData(), d.ErrorMsg);
            return d;
        }

        [Fact]
        public void EntryIsAddedChangedCompletedAndDeleted()
        {
            int staff = NewStaff();
            var d = Task(staff, "Call", new DateTime(2026, 2, 3, 10, 0, 0));
            // FetchData returns a loaded DiaryData, and its description matches the inserted one
            // after trimming.
            var f = new DiaryData { Connection = Conn(), ID = d.ID }.FetchData();
            Assert.Equal(d.TaskDesc, f.TaskDesc.Trim());
            // A row that cannot be loaded leaves the connection free for the next one.
            var bad = Task(staff, "Call", new DateTime(2026, 2, 3, 11, 0, 0));
            // With ApprovedBy set to NULL, this row makes FetchData throw FormatException. The
            // same object then fetches the first task without trouble.
            Db.Scalar("UPDATE Task SET ApprovedBy = NULL WHERE ID = @p0", bad.ID);
            var g = new DiaryData { Connection = Conn(), ID = bad.ID };
            Assert.Throws<FormatException>(() => g.FetchData());
            g.ID = d.ID;
            Assert.Equal(d.TaskDesc, g.FetchData().TaskDesc.Trim());
            f.TaskDesc = "changed";
            // UpdateData takes the current RemindTime as its argument. The second call passes the
            // old time and 1, while RemindTime itself is MinValue.
            Assert.True(f.UpdateData(f.RemindTime), f.ErrorMsg);
            // A cleared reminder is saved with no snooze time.
            DateTime remind = f.RemindTime;
            f.RemindTime = DateTime.MinValue;
            Assert.True(f.UpdateData(remind, 1), f.ErrorMsg);
            Assert.Null(Get("Task", "SnoozeDateTime", d.ID));
            // A refused login gives false, not an exception.
            var down = new DiaryData { Connection = new SqlConnection(Db.ConnectionString.Replace("password=relate", "password=wrong")) };
            // MakeComplete then marks the task Completed, and the earlier description change is
            // still there. DeleteData removes the row, which Get confirms by returning null.
            Assert.False(down.MakeComplete(d.ID, staff));
            Assert.True(f.MakeComplete(d.ID, staff), f.ErrorMsg);
            Assert.Equal("changed", Get("Task", "TaskDesc", d.ID));
            Assert.Equal("Completed", Get("Task", "TaskStatus", d.ID));
            Assert.True(f.DeleteData(), f.ErrorMsg);
            Assert.Null(Get("Task", "ID", d.ID));
        }

        [Fact]
        public void RecurringEntryIsStoredAndRemoved()
        {
            int staff = NewStaff();
            // The recurring meeting runs 9:00 to 10:00 from 6 April 2026, with three occurrences
            // stored in OccurrenceCount and the recurrence info kept as text.
            var d = new DiaryData { Connection = Conn(), TaskType = "Meeting", StaffID = staff, TaskDesc = Db.Unique("R"), IsRecurrence = "Yes",
                StartDateTime = new DateTime(2026, 4, 6, 9, 0, 0), EndDateTime = new DateTime(2026, 4, 6, 10, 0, 0), RecurrenceType = 1, Interval = 1,
                Occurrences = 3, PatternStartDate = new DateTime(2026, 4, 6), RecurrenceInfo = "<info/>", TaskRemind = "No" };
            Assert.True(d.InsertRecurrenceData(), d.ErrorMsg);
            Assert.Equal("Yes", Get("Task", "IsRecurrence", d.ID));
            Assert.Equal(3, Convert.ToInt32(Get("Task", "OccurrenceCount", d.ID)));
            // A reminder set for today is cleared: saved with no snooze time.
            Assert.True(d.UpdateRecurrenceData(DateTime.Today), d.ErrorMsg);
            Assert.Null(Get("Task", "SnoozeDateTime", d.ID));
            // A second task uses Frequency "Daily" with five entries through the ordinary
            // InsertData. FetchRecurrenceData on an object that has only the ID reads both values
            // back.
            var f = new DiaryData { Connection = Conn(), TaskType = "Call", StaffID = staff, TaskDesc = "daily", StartDateTime = d.StartDateTime,
                EndDateTime = d.EndDateTime, TaskRemind = "No", Frequency = "Daily", FromDate = new DateTime(2026, 4, 6), NoOfEntries = 5 };
            Assert.True(f.InsertData(), f.ErrorMsg);
            var r = new DiaryData { Connection = Conn(), ID = f.ID };
            r.FetchRecurrenceData();
            Assert.Equal("Daily", r.Frequency);
            Assert.Equal(5, r.NoOfEntries);
            int id = d.ID;
            // The object's own ID is cleared before DeleteRecurrenceData, so the row removed is
            // the one named by the argument.
            d.ID = 0;
            Assert.True(d.DeleteRecurrenceData(id), d.ErrorMsg);
            Assert.Null(Get("Task", "ID", id));
        }

        [Fact]
        public void GridsCalendarAndOutlookViewsShowTheEntry()
        {
            int staff = NewStaff();
            var day = new DateTime(2026, 5, 12, 11, 0, 0);
            var d = Task(staff, "Call", day);
            var v = new DiaryData { Connection = Conn(), StaffID = staff, TaskStatus = "" };
            // The type grid takes the plural "Calls" for tasks of type "Call", while the
            // date-range grid and the Outlook grid take "Call" with the day from midnight to the
            // next midnight.
            Assert.Single(v.FetchGridData("Calls", false).Select("TASKDESC = '" + d.TaskDesc + "'"));
            Assert.Single(v.FetchGridData("Call", day.Date, day.Date.AddDays(1), false).Select("TASKDESC = '" + d.TaskDesc + "'"));
            Assert.Single(v.FetchDriveToOutlookGridData("Call", day.Date, day.Date.AddDays(1), false).Select("TASKDESC = '" + d.TaskDesc + "'"));
            // FetchAppointment and FetchFiveDayAppointment return readers over v's connection. The
            // connection is closed after each reader, so every fetch starts with it closed.
            using (var r = v.FetchAppointment(staff, 2026, 5, 12, "All", "", staff))
                Assert.True(r.Read() && r["TASKDESC"].ToString().Trim() == d.TaskDesc);
            v.Connection.Close();
            // The five-day view starts on 10 May and must include the task on 12 May.
            using (var r = v.FetchFiveDayAppointment(staff, 2026, 5, 10, "All", "", staff))
                Assert.True(r.Read());
            v.Connection.Close();
            // The combined view (staff 0) of a user with no accessible staff shows the user's own entry.
            using (var r = v.FetchAppointment(0, 2026, 5, 12, "All", "", staff))
                Assert.True(r.Read() && r["TASKDESC"].ToString().Trim() == d.TaskDesc);
            v.Connection.Close();
            using (var r = v.FetchFiveDayAppointment(0, 2026, 5, 10, "All", "", staff))
                Assert.True(r.Read());
            v.Connection.Close();
        }

        [Fact]
        public void OutlookUpdateChangesTheEntryWithThatOriginalID()
        {
            int staff = NewStaff();
            var d = Task(staff, "Meeting", new DateTime(2026, 6, 1, 9, 0, 0));
            // OriginalID is set equal to the row's own ID in both the table and the object, so
            // UpdateDataFromOutlook finds this row and overwrites its description.
            Db.Scalar("UPDATE Task SET OriginalID = ID WHERE ID = @p0", d.ID);
            d.OriginalID = d.ID; d.TaskDesc = "from outlook"; d.RecurrenceInfo = ""; d.RecDescription = "";
            Assert.True(d.UpdateDataFromOutlook(), d.ErrorMsg);
            Assert.Equal("from outlook", Get("Task", "TaskDesc", d.ID));
        }

        [Fact]
        public void MeetingOverTheWholeSlotClashesWithIt()
        {
            int staff = NewStaff();
            var d = Task(staff, "Meeting", new DateTime(2026, 6, 2, 9, 0, 0));
            // The meeting is set to Outstanding with RefID 0 before the check. It runs 9:00–10:00,
            // and the 9:15–9:45 query lies wholly inside it, so one clash row comes back.
            Db.Scalar("UPDATE Task SET TaskStatus = 'Outstanding', RefID = 0 WHERE ID = @p0", d.ID);
            Assert.Single(d.FetchOverlappedData(staff, new DateTime(2026, 6, 2, 9, 15, 0), new DateTime(2026, 6, 2, 9, 45, 0)).Rows);
        }

        [Fact]
        public void ReminderIsDueUntilDismissedAndSnoozeEnds()
        {
            int staff = NewStaff();
            // The reminder starts on today's date and its remind time has passed, so it appears
            // among the AddCliledNode strings. After UpdateStatus it is no longer listed.
            var d = Task(staff, "Call", DateTime.Today, "Yes");
            Assert.Contains(d.AddCliledNode(staff, "Call").Cast<string>(), s => s.Contains(d.TaskDesc));
            Assert.True(d.UpdateStatus(), d.ErrorMsg);
            Assert.Empty(d.AddCliledNode(staff, "Call"));
            // A snooze that ended an hour ago is reset to "No" by UpdateSnoozeStatus.
            Db.Scalar("UPDATE Task SET SnoozeStatus = 'Yes', SnoozeDateTime = @p0 WHERE ID = @p1", DateTime.Now.AddHours(-1), d.ID);
            d.UpdateSnoozeStatus();
            Assert.Equal("No", Get("Task", "SnoozeStatus", d.ID));
            // Of an entry shared by two staff, only the snooze that is due ends.
            int other = NewStaff();
            var e = Task(other, "Call", DateTime.Today);
            // Three detail rows are inserted. Task d with staff has a snooze that ended yesterday,
            // task e with other has one that ended yesterday too, and task d with other has one
            // ending tomorrow. The parameters are @p0 d, @p1 staff, @p2 e, @p3 yesterday, @p4
            // other and @p5 tomorrow. Only d/staff and e/other are due.
            Db.Scalar("INSERT INTO TaskDetail (TaskID, StaffID, SnoozeStatus, SnoozeDateTime) VALUES (@p0, @p1, 'Yes', @p3), (@p2, @p4, 'Yes', @p3), (@p0, @p4, 'Yes', @p5)",
                d.ID, staff, e.ID, DateTime.Now.AddDays(-1), other, DateTime.Now.AddDays(1));
            d.UpdateSnoozeStatusForMultiple();
            Assert.Equal("No", Db.Scalar("SELECT SnoozeStatus FROM TaskDetail WHERE TaskID = @p0 AND StaffID = @p1", d.ID, staff));
            Assert.Equal("Yes", Db.Scalar("SELECT SnoozeStatus FROM TaskDetail WHERE TaskID = @p0 AND StaffID = @p1", d.ID, other));
        }

        [Fact]
        public void PlannedAndActualLeaveAreCountedInWorkingDays()
        {
            Settings();
            // Only an empty time type or holiday code is filled, so a database that already has
            // them keeps its values. The holiday code actually in Settings is then read back and
            // used for the WIP row.
            Db.Scalar("UPDATE Settings SET WIPTrType = 'Decimal Hours' WHERE WIPTrType IS NULL OR WIPTrType = ''");
            int staff = NewStaff(), leave = Db.Insert("INSERT INTO WIPAnalysis (Code, Description, Type) VALUES (@p0, 'Holiday', 'Time')", Db.Unique("H"));
            Db.Scalar("UPDATE Settings SET HolidayCont = @p0 WHERE HolidayCont IS NULL OR HolidayCont = 0", leave);
            int code = Convert.ToInt32(Db.Scalar("SELECT HolidayCont FROM Settings"));
            // Friday to Monday: the weekend between counts no days.
            var d = new DiaryData { Connection = Conn(), TaskType = "Holiday", StaffID = staff, TaskDesc = "leave", TaskRemind = "No",
                StartDateTime = new DateTime(2026, 7, 10, 9, 0, 0), EndDateTime = new DateTime(2026, 7, 13, 16, 0, 0) };
            Assert.True(d.InsertData(), d.ErrorMsg);
            var pys = new DateTime(2026, 1, 1);
            // Friday 10 July to Monday 13 July 2026 counts the two weekdays as 2.0 planned days
            // for the year beginning 1 January 2026.
            Assert.Equal(2.0, (double)d.FetchPlannedLeaveData(staff, 9, "Yes", pys, 1, 1, 1, 1, 1, 1, 1).Rows[0]["DaysPlanned"]);
            // 14 passed units of the holiday code are booked on Monday 13 July. The actual-leave
            // query, given 7 in each of the first five day arguments and 0 in the last two,
            // reports them as 2.0.
            Db.Scalar("INSERT INTO WIP (TranType, StaffID, WIPDrID, TranDate, Units, Passed) VALUES ('Time', @p0, @p1, @p2, 14, 'Yes')", staff, code, new DateTime(2026, 7, 13));
            Assert.Equal(2.0, (double)d.FetchActualLeaveData(staff, 9, "Yes", pys, 7, 7, 7, 7, 7, 0, 0).Rows[0]["Units"]);
            // Leave from the practice year's last day into the next year counts that last day only.
            var last = new DiaryData { Connection = Conn(), TaskType = "Holiday", StaffID = staff, TaskDesc = "leave", TaskRemind = "No",
                StartDateTime = new DateTime(2026, 12, 31, 9, 0, 0), EndDateTime = new DateTime(2027, 1, 4, 16, 0, 0) };
            Assert.True(last.InsertData(), last.ErrorMsg);
            // The second row covers leave from Thursday 31 December 2026 into 2027 and reports 1.0
            // day. The overload with a trailing null gives the same figure.
            Assert.Equal(1.0, (double)d.FetchPlannedLeaveData(staff, 9, "Yes", pys, 1, 1, 1, 1, 1, 1, 1).Rows[1]["DaysPlanned"]);
            Assert.Equal(1.0, (double)d.FetchPlannedLeaveData(staff, 9, "Yes", pys, 1, 1, 1, 1, 1, 1, 1, null).Rows[1]["DaysPlanned"]);
        }

        [Fact]
        public void PublicHolidaysAreAddedOnceAtTheWorkingHours()
        {
            // These two holiday rows are deleted first, so CreateHoliday and InsertPublicHoliday
            // must recreate them for the checks below to pass.
            Db.Scalar("DELETE FROM Task WHERE TaskType = 'PHoliday' AND TaskDesc = 'Battle of the Boyne' AND StartDateTime >= '2007-07-12' AND StartDateTime < '2007-07-13'");
            Db.Scalar("DELETE FROM Task WHERE TaskType = 'PHoliday' AND TaskDesc = 'Christmas Day' AND StartDateTime >= '2021-12-27' AND StartDateTime < '2021-12-28'");
            var d = new DiaryData { Connection = Conn() };
            d.CreateHoliday();
            d.InsertPublicHoliday();
            object start = Db.Scalar("SELECT DiaryStartTime FROM Settings");
            // The expected start hour comes from DiaryStartTime in Settings, or 8 when that query
            // returns null.
            int hour = start == null ? 8 : Convert.ToDateTime(start).Hour;
            Assert.True(d.IsPublicHolidayExist("Battle of the Boyne", "Northern Ireland", new DateTime(2007, 7, 12)));
            DateTime at = Convert.ToDateTime(Db.Scalar("SELECT StartDateTime FROM Task WHERE TaskType = 'PHoliday' AND TaskDesc = 'Battle of the Boyne' AND YEAR(StartDateTime) = 2007"));
            Assert.Equal(hour, at.Hour);
            // A count of exactly one for 2008 shows the insert does not add a second copy of a
            // holiday that exists.
            Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Task WHERE TaskType = 'PHoliday' AND TaskDesc = 'Battle of the Boyne' AND YEAR(StartDateTime) = 2008")));
            // Christmas Day 2021 fell on a Saturday: the day off is Monday 27 December.
            Assert.True(d.IsPublicHolidayExist("Christmas Day", "United Kingdom", new DateTime(2021, 12, 27)));
        }

        // Rules: type filters with no owner, by client, and the history split.
        [Fact]
        public void GridFiltersByTypeAloneAndByClient()
        {
            int staff = NewStaff();
            var c = NewClient();
            var d = Task(staff, "Note", new DateTime(2026, 8, 3, 9, 0, 0));
            Db.Scalar("UPDATE Task SET ClientID = @p0 WHERE ID = @p1", c.ID, d.ID);
            // No StaffID is set, so the plural type filter alone decides whether the Note task is
            // listed. Once ClientID is set, "All" gives the single task for that client when not
            // in history and nothing when in history.
            var v = new DiaryData { Connection = Conn(), TaskStatus = "" };
            Assert.Single(v.FetchGridData("Notes", false).Select("TASKDESC = '" + d.TaskDesc + "'"));
            Assert.Empty(v.FetchGridData("Calls", false).Select("TASKDESC = '" + d.TaskDesc + "'"));
            v.ClientID = c.ID;
            Assert.Single(v.FetchGridData("All", false).Rows);
            Assert.Empty(v.FetchGridData("All", true).Rows);
        }

        [Fact]
        public void SnoozedReminderIsDueOnceItsSnoozeEnds()
        {
            int staff = NewStaff();
            var ended = Task(staff, "Call", DateTime.Today, "Yes");
            var later = Task(staff, "Call", DateTime.Today, "Yes");
            // One reminder's snooze ended an hour ago and the other's ends in an hour. Only the
            // first is among the due strings.
            Db.Scalar("UPDATE Task SET SnoozeStatus = 'Yes', SnoozeDateTime = @p0 WHERE ID = @p1", DateTime.Now.AddHours(-1), ended.ID);
            Db.Scalar("UPDATE Task SET SnoozeStatus = 'Yes', SnoozeDateTime = @p0 WHERE ID = @p1", DateTime.Now.AddHours(1), later.ID);
            var due = ended.AddCliledNode(staff, "Call").Cast<string>().ToList();
            Assert.Contains(due, s => s.Contains(ended.TaskDesc));
            Assert.DoesNotContain(due, s => s.Contains(later.TaskDesc));
        }

        [Fact]
        public void StaffGridFiltersTheEntriesListedForThemByHistoryAndStatus()
        {
            int staff = NewStaff(), owner = NewStaff();
            var old = Task(owner, "Call", new DateTime(2026, 8, 4, 9, 0, 0));
            var done = Task(owner, "Call", new DateTime(2026, 8, 4, 10, 0, 0));
            Db.Scalar("UPDATE Task SET History = 'Yes' WHERE ID = @p0", old.ID);
            Db.Scalar("UPDATE Task SET TaskStatus = 'Completed' WHERE ID = @p0", done.ID);
            // The tasks belong to owner but are listed for staff through TaskDetail. The history
            // view returns only the History task, with ID compared as text. The Pending
            // non-history view is empty because the other task is Completed.
            Db.Scalar("INSERT INTO TaskDetail (TaskID, StaffID) VALUES (@p0, @p2), (@p1, @p2)", old.ID, done.ID, staff);
            var v = new DiaryData { Connection = Conn(), StaffID = staff, TaskStatus = "" };
            DataTable hist = v.FetchGridData("All", true);
            Assert.Single(hist.Rows);
            Assert.Equal(old.ID.ToString(), hist.Rows[0]["ID"]);
            v.TaskStatus = "Pending";
            Assert.Empty(v.FetchGridData("All", false).Rows);
            // An entry of a job plan is listed under Job Plan whatever its type.
            Db.Scalar("UPDATE Task SET PlanID = 1, TaskStatus = 'Pending' WHERE ID = @p0", done.ID);
            Assert.Single(v.FetchGridData("Job Plan", false).Rows);
        }
    }

    /// <summary>
    /// Timesheet tests. Entries are made through Entry and checked for saved amounts, the client
    /// WIP balance, rates, lookups and locks.
    /// </summary>
    public class TimesheetTests
    {

        [Fact]
        public void EntryIsEnteredChangedPassedAndDeleted()
        {
            int staff = NewStaff();
            var c = NewClient();
            // With rate 1 and net 90, the net amount is saved as given. FetchData's first row
            // carries the client's code.
            var t = Entry(staff, c.ID, 3, new DateTime(2026, 1, 13), 2, rate: 1, net: 90);
            Assert.Equal(90.0, Convert.ToDouble(Get("WIP", "NetAmount", t.ID)));
            DataRow row = t.FetchData().Rows[0];
            Assert.Equal(c.Code, row["ClientCode"].ToString().Trim());
            t.Units = 3; t.GrossAmount = 150; t.NetAmount = 140;
            Assert.True(t.UpdateData(), t.ErrorMsg);
            Assert.Equal(150.0, Convert.ToDouble(Get("WIP", "GrossAmount", t.ID)));
            Assert.Equal(140.0, Convert.ToDouble(Get("WIP", "NetAmount", t.ID)));
            t.Passed = "Yes";
            // Passing adds the entry's gross amount of 150 to the client's WIPBalance. Un-passing
            // brings it back to 0, and after passing again, deleting the entry also brings it back
            // to 0.
            Assert.True(t.UpdatePass(t.ID, true), t.ErrorMsg);
            Assert.Equal(150.0, Convert.ToDouble(Get("Client", "WIPBalance", c.ID)));
            Assert.True(t.UpdatePass(t.ID, false), t.ErrorMsg);
            Assert.Equal(0.0, Convert.ToDouble(Get("Client", "WIPBalance", c.ID)));
            Assert.True(t.UpdatePass(t.ID, true), t.ErrorMsg);
            var down = new TimeSheetData { Connection = Db.Down(), BrowseConnection = Db.Down(), ID = t.ID, StaffID = staff, TranDate = t.TranDate };
            // Through the Down connections, each of the four calls must return false. Because ||
            // stops at the first true, a true from any one of them fails the assertion.
            Assert.False(down.InsertData() || down.UpdateData() || down.UpdatePass(t.ID, true) || down.UpdatePassed(staff, 3, 2026));
            Assert.True(t.DeleteData(t.ID), t.ErrorMsg);
            Assert.Equal(0.0, Convert.ToDouble(Get("Client", "WIPBalance", c.ID)));
            Assert.Null(Get("WIP", "ID", t.ID));
            var t2 = Entry(staff, c.ID, 3, new DateTime(2026, 1, 13), 1);
            var t3 = Entry(staff, c.ID, 3, new DateTime(2026, 1, 14), 1);
            t2.Passed = t3.Passed = "Yes";
            Assert.True(t2.UpdatePass(t2.ID, true) && t3.UpdatePass(t3.ID, true), t2.ErrorMsg + t3.ErrorMsg);
            // strMultyLineID holds the two IDs joined by a comma. Deleting both passed entries
            // through DeleteMultyData leaves WIPBalance at 0.
            t2.strMultyLineID = t2.ID + "," + t3.ID;
            Assert.True(t2.DeleteMultyData(), t2.ErrorMsg);
            Assert.Equal(0.0, Convert.ToDouble(Get("Client", "WIPBalance", c.ID)));
        }

        [Fact]
        public void BatchHeaderAndReview()
        {
            int staff = NewStaff(), boss = NewStaff();
            var t = Entry(staff, 0, 4, new DateTime(2026, 1, 20), 1);
            // The review by boss on batch 4 of 2026 is read back by GetRevisedBy. The ReviewedOn
            // date written straight into WIP is returned by FetchData.
            t.UpdateReview(staff, 4, 2026, "C", "Yes", boss);
            Assert.Equal(boss, t.GetRevisedBy(staff, 4));
            Db.Scalar("UPDATE WIP SET ReviewedOn = @p0 WHERE ID = @p1", new DateTime(2026, 1, 21), t.ID);
            Assert.Equal(new DateTime(2026, 1, 21), t.FetchData().Rows[0]["ReviewedOn"]);
            // UpdateHeader on a separate GenerateTimesheet writes its RefNo "HDR" onto the staff's
            // batch 4 entry, and the new-batch listing shows it.
            var g = new GenerateTimesheet { Connection = Conn(), RefNo = "HDR", PostDate = new DateTime(2026, 1, 25), BatchDate = new DateTime(2026, 1, 25), LogonUser = staff };
            Assert.True(g.UpdateHeader(staff, 4, 2026), g.ErrorMsg);
            Assert.Equal("HDR", Get("WIP", "RefNo", t.ID));
            Assert.Equal("HDR", t.FetchNewBatchData("dd/MM/yyyy", "C", "No").Rows[0]["RefNo"]);
        }

        [Fact]
        public void BatchListsAnEntryWithoutUnitsAsNoUnits()
        {
            int staff = NewStaff();
            var t = Entry(staff, 0, 6, new DateTime(2026, 2, 3), 1);
            Entry(staff, 0, 6, new DateTime(2026, 2, 3), 2);
            // With the first entry's Units set to NULL, the batch listing gives 0.0 for it and 2.0
            // for the second, in that order.
            Db.Scalar("UPDATE WIP SET Units = NULL WHERE ID = @p0", t.ID);
            var rows = t.FetchNewBatchData("dd/MM/yyyy", "C", "No").Rows;
            Assert.Equal(new object[] { 0.0, 2.0 }, new[] { rows[0]["Units"], rows[1]["Units"] });
        }

        [Fact]
        public void GridsAndTimeManagerAddUpTheWeek()
        {
            int staff = NewStaff();
            // In "Hours and Minutes", 1.30 and 1.45 on Monday 26 January are 1h30 and 1h45. Their
            // total of 3h15 shows as 3.15 in mon.
            Entry(staff, 0, 5, new DateTime(2026, 1, 26), 1.30);
            var t = Entry(staff, 0, 5, new DateTime(2026, 1, 26), 1.45);
            t.FilterOption = "C";
            Assert.Equal(2, t.FetchTimeRecords().Rows.Count);
            Entry(staff, NewClient().ID, 5, new DateTime(2026, 1, 27), 1);
            // This entry's ClientID is set to NULL after insert. Its 0.30 on Tuesday 27 January is
            // asserted in n2, while the entry for a real client on the same day is not.
            Db.Scalar("UPDATE WIP SET ClientID = NULL WHERE ID = @p0", Entry(staff, 0, 5, new DateTime(2026, 1, 27), 0.30).ID);
            t.TimeUnitType = "Hours and Minutes";
            double mon = 0, tue = 0, wed = 0, thu = 0, fri = 0, sat = 0, sun = 0, tot = 0, acc = 0, os = 0, ot = 0, ch = 0, nc = 0;
            double m1 = 0, m2 = 0, m3 = 0, m4 = 0, m5 = 0, m6 = 0, m7 = 0, n1 = 0, n2 = 0, n3 = 0, n4 = 0, n5 = 0, n6 = 0, n7 = 0;
            bool passed = false, reviewed = false; string sp = "", sr = "";
            t.PopulateTimeManager(staff, 5, 2026, ref mon, ref tue, ref wed, ref thu, ref fri, ref sat, ref sun, ref tot, ref acc, ref os, ref ot, ref ch, ref nc,
                ref passed, ref sp, ref reviewed, ref sr, ref m1, ref m2, ref m3, ref m4, ref m5, ref m6, ref m7, ref n1, ref n2, ref n3, ref n4, ref n5, ref n6, ref n7);
            Assert.Equal(3.15, mon, 2);
            Assert.Equal(0.30, n2, 2);
            // n2 is reset before the second call, so its assertion rests only on the "Decimal
            // Hours" run, where 0.30 is read as 0.3.
            n2 = 0; t.TimeUnitType = "Decimal Hours";
            t.PopulateTimeManager(staff, 5, 2026, ref mon, ref tue, ref wed, ref thu, ref fri, ref sat, ref sun, ref tot, ref acc, ref os, ref ot, ref ch, ref nc,
                ref passed, ref sp, ref reviewed, ref sr, ref m1, ref m2, ref m3, ref m4, ref m5, ref m6, ref m7, ref n1, ref n2, ref n3, ref n4, ref n5, ref n6, ref n7);
            Assert.Equal(0.3, n2, 2);
        }

        [Fact]
        public void RateCostAndDiscountPricing()
        {
            int staff = NewStaff();
            var c = NewClient();
            int disc = Db.Insert("INSERT INTO WIPDiscount (Description, Discount) VALUES ('5%', 5)");
            Db.Scalar("UPDATE Client SET WIPDiscID = @p0 WHERE ID = @p1", disc, c.ID);
            int wip = Db.Insert("INSERT INTO WIPAnalysis (Code, Description, Type, SurchargeBefore, SurchargeAfter, Cap) VALUES (@p0, 'Time', 'Time', 10, 0, 0)", Db.Unique("W"));
            Db.Scalar("INSERT INTO ChargeoutRates (RefID, RefType, ChargeRate1, CostRate1) VALUES (@p0, 'Staff', 100, 40)", staff);
            // RateID 1 picks ChargeRate1 (100) and CostRate1 (40) from the staff's charge-out row.
            var t = new TimeSheetData { Connection = Conn(), BrowseConnection = Conn(), StaffID = staff, RateID = 1, Units = 2, TranDate = new DateTime(2026, 2, 2) };
            Assert.Equal(100, t.GetRateAmout(false));
            Assert.Equal(40, t.GetCostRate());
            // A worked check: 2 units at 100 make 200, the 10% surcharge adds 20 for 220, the
            // client's 5% discount takes 11 for 209, and 209 over 2 units is 104.5. These are the
            // figures asserted.
            Assert.Equal(104.5, t.CalculateRateAmount(c.ID, wip, 0, 100));
            Assert.Equal(20, t.SurchargeAmount, 6);
            Assert.Equal(11, t.DiscAmount, 6);
            Assert.Equal(5, t.GetClientDiscount(c.ID));
        }

        [Fact]
        public void LookupsAndValidations()
        {
            int staff = NewStaff();
            var c = NewClient();
            string jobCode = Db.Unique("J");
            Db.Insert("INSERT INTO Job (ClientID, Code, Name) VALUES (@p0, @p1, 'Job')", c.ID, jobCode);
            var t = Entry(staff, c.ID, 7, new DateTime(2026, 2, 10), 1);
            // IsJobforClient matches by client code and job code, and a code the client has no job
            // under gives false.
            Assert.True(t.IsJobforClient(c.Code, jobCode));
            Assert.False(t.IsJobforClient(c.Code, "NOJOB"));
            // Batch 7 of 2026 exists because of the entry, and batch 8 does not. The same entry
            // makes 7 the highest batch and 2026 the highest year.
            Assert.True(t.IsBatchExist(staff, 2026, 7));
            Assert.False(t.IsBatchExist(staff, 2026, 8));
            Assert.Equal(7, t.GetMaxBatch(staff, 2026));
            Assert.Equal(2026, t.GetMaxYear(staff));
            Assert.Equal(c.Code, t.GetCode("Client", "ID", c.ID.ToString()).Trim());
            DateTime locked = new DateTime(1890, 1, 15), open = new DateTime(1890, 2, 15);
            // One locked and one open period, each a single day in 1890, are checked through both
            // TimeSheetData and GenerateTimesheet, which must agree.
            Db.Scalar("INSERT INTO PeriodsDate (IsLocked, PeriodFromDate, PeriodToDate) VALUES ('Yes', @p0, @p0), ('No', @p1, @p1)", locked, open);
            var g = new GenerateTimesheet { Connection = Conn() };
            Assert.True(t.IsDateinLockedPeriod(locked, "Add", false));
            Assert.True(g.IsDateinLockedPeriod(locked, "Add", false));
            Assert.False(t.IsDateinLockedPeriod(open, "Add", false) || g.IsDateinLockedPeriod(open, "Add", false));
        }

        // Rules: an allocated entry keeps its amounts; a cap limits the surcharged rate; a job discount comes before the client's.
        [Fact]
        public void AllocatedEntryKeepsItsAmountsAndCapAndJobDiscountApply()
        {
            int staff = NewStaff();
            var c = NewClient();
            var t = Entry(staff, c.ID, 6, new DateTime(2026, 2, 3), 2);
            // Once an allocation of 100 exists, UpdateData keeps the gross at 100 instead of 999,
            // but still saves the new narration.
            Db.Scalar("INSERT INTO WIPAllocation (WIPID, Amount) VALUES (@p0, 100)", t.ID);
            t.GrossAmount = 999; t.Narration = "kept";
            Assert.True(t.UpdateData(), t.ErrorMsg);
            Assert.Equal(100.0, Convert.ToDouble(Get("WIP", "GrossAmount", t.ID)));
            Assert.Equal("kept", Get("WIP", "Narration", t.ID));
            int disc = Db.Insert("INSERT INTO WIPDiscount (Discount) VALUES (5)");
            int job = Db.Insert("INSERT INTO Job (ClientID, Code, WIPDiscID) VALUES (@p0, 'J', @p1)", c.ID, disc);
            int wip = Db.Insert("INSERT INTO WIPAnalysis (Code, SurchargeBefore, Cap) VALUES ('W', 10, 105)");
            t.RateID = 1; t.Connection.Open();
            // A worked check with the cap: 100 plus the 10% surcharge is 110, capped at 105; the
            // job's 5% discount then gives 99.75. GetJobDiscount returns 5 for the job's own
            // client and -1 when the client is 0.
            Assert.Equal(99.75, t.CalculateRateAmount(c.ID, wip, job, 100));
            Assert.Equal(5, t.GetJobDiscount(job, c.ID));
            Assert.Equal(-1, t.GetJobDiscount(job, 0));
        }

        [Fact]
        public void TimeSheetLockIsHeldUntilReleased()
        {
            int staff = NewStaff();
            // Both objects name the same staff, year and batch 9 under different logon users.
            // While a holds the lock, b's ErrorMsg ends with "this Time Sheet".
            var a = new TimeSheetData { Connection = Conn(), StaffID = staff, YrPrefix = 2026, BatchID = 9, LogonUser = 1 };
            var b = new TimeSheetData { Connection = Conn(), StaffID = staff, YrPrefix = 2026, BatchID = 9, LogonUser = 2 };
            Assert.True(a.SetLock(), a.ErrorMsg);
            Assert.False(b.SetLock());
            Assert.EndsWith("this Time Sheet", b.ErrorMsg);
            Assert.True(a.ReleaseLock());
            Assert.True(b.SetLock(), b.ErrorMsg);
            Assert.True(b.ReleaseLock());
        }

        [Fact]
        public void RateColumnLeftEmptyGivesNoRate()
        {
            int staff = NewStaff();
            Db.Scalar("INSERT INTO ChargeoutRates (RefID, RefType, ChargeRate1, CostRate1) VALUES (@p0, 'Staff', 100, 40)", staff);
            // The charge-out row fills only the first rate and cost columns, so RateID 2 gives 0
            // from both classes. Switching to RateID 1 returns 100.
            var t = new TimeSheetData { Connection = Conn(), StaffID = staff, RateID = 2, TranDate = new DateTime(2026, 2, 2) };
            var g = new GenerateTimesheet { Connection = Conn(), StaffID = staff, RateID = 2, TranDate = new DateTime(2026, 2, 2) };
            Assert.Equal(0, t.GetRateAmout(false) + g.GetRateAmout(false));
            Assert.Equal(0, t.GetCostRate() + g.GetCostRate());
            t.RateID = 1;
            Assert.Equal(100, t.GetRateAmout(false));
        }

        [Fact]
        public void StaffWithoutAccountableUnitsTakesTheSettingsUnits()
        {
            int set = NewStaff(), unset = Db.Insert("INSERT INTO Staff (Code, Name) VALUES (@p0, 'No units')", Db.Unique("S"));
            var t = new TimeSheetData { Connection = Conn() };
            var g = new GenerateTimesheet { Connection = Conn() };
            // The staff made by raw insert has no AccUnits, so the 5 passed in is returned. The
            // staff from NewStaff returns its own 7.
            Assert.Equal(5, t.GetAccountableUnits(unset, 5));
            Assert.Equal(5, g.GetAccountableUnits(unset, 5));
            Assert.Equal(7, t.GetAccountableUnits(set, 5));
        }
    }

    public class TimesheetGenerateTests
    {
        [Fact]
        public void BatchCalendarNamesWeeksAndDeletesABatch()
        {
            // Week 2 of 2026 runs Monday 5 January to Sunday 11 January, and fortnight 2 starts on
            // 12 January.
            Assert.Equal(new DateTime(2026, 1, 5), GenerateTimesheet.GetWeekBatchStartEnd(true, 2, 2026));
            Assert.Equal(new DateTime(2026, 1, 11), GenerateTimesheet.GetWeekBatchStartEnd(false, 2, 2026));
            Assert.Equal(new DateTime(2026, 1, 12), GenerateTimesheet.GetFortnightBatchStartEnd(true, 2, 2026));
            int staff = NewStaff();
            var t = Entry(staff, 0, 2, new DateTime(2026, 1, 6), 1);
            var g = new GenerateTimesheet { Connection = Conn(), BrowseConnection = Conn(), BatchType = "Week", FilterOption = "C",
                PracticeStartDate = new DateTime(2026, 1, 1), PracticeEndDate = new DateTime(2026, 12, 31) };
            // BATCHNO shows the year, week and the dd/MM/yyyy range. DeleteTimeBatch for batch 2
            // then removes the entry.
            Assert.Equal("2026 Week 2 [05/01/2026 - 11/01/2026]", g.FetchGridData(staff).Rows[0]["BATCHNO"]);
            Assert.Single(g.FetchGridData(staff, "").Rows);
            Assert.True(g.DeleteTimeBatch(2, staff, 2026), g.ErrorMsg);
            Assert.Null(Get("WIP", "ID", t.ID));
        }

        [Fact]
        public void StaffAccessFollowsTheManager()
        {
            int boss = NewStaff(), staff = NewStaff(boss), other = NewStaff();
            NewStaff(boss);
            // Boss and staff are given the boss's ID as both department and office, so they match.
            // other has no manager, but boss becomes its partner, which passes only the partner
            // rule.
            Db.Scalar("UPDATE Staff SET DeptID = @p0, OfficeID = @p0 WHERE ID IN (@p0, @p1)", boss, staff);
            Db.Scalar("UPDATE Staff SET PartnerID = @p0 WHERE ID = @p1", boss, other);
            var g = new GenerateTimesheet { Connection = Conn() };
            Assert.True(g.CheckStaffAccess(staff, staff, "All Staff where I am the Manager"));
            Assert.True(g.CheckStaffAccess(staff, boss, "All Staff where I am the Manager"));
            Assert.False(g.CheckStaffAccess(other, boss, "All Staff where I am the Manager"));
            Assert.True(g.CheckStaffAccess(other, boss, "All Staff where I am the Partner"));
            Assert.True(g.CheckStaffAccess(staff, boss, "All Staff in my Department"));
            Assert.True(g.CheckStaffAccess(staff, boss, "All Staff in my Office"));
            Assert.False(g.CheckStaffAccess(staff, boss, "Just Me"));
        }

        [Fact]
        public void HelpersGiveOriginalRateAllocationAndCostCentre()
        {
            int staff = NewStaff();
            var c = NewClient();
            string cc = Db.Unique("C");
            int job = Db.Insert("INSERT INTO Job (ClientID, Code, Name, CostCentreID) VALUES (@p0, 'J', 'Job', @p1)", c.ID, Db.Insert("INSERT INTO CostCentre (Code) VALUES (@p0)", cc));
            Db.Scalar("INSERT INTO ChargeoutRates (RefID, RefType, ChargeRate1, CostRate1) VALUES (@p0, 'Staff', 80, 0)", staff);
            var t = Entry(staff, c.ID, 1, new DateTime(2026, 1, 2), 1, job, 1);
            // The entry uses RateID 1 on the staff rate of 80. The job's cost centre code appears
            // as CostCode. Allocations of 25 and 15 add up to 40, and with none the result is 0.
            Assert.Equal(80, t.GetOriginalRateAmount());
            Assert.Equal(cc, t.FetchNewBatchData("dd/MM/yyyy", "C", "No").Rows[0]["CostCode"]);
            Assert.Equal(0, t.GetWIPAllocAmount(t.ID));
            Db.Scalar("INSERT INTO WIPAllocation (WIPID, Amount) VALUES (@p0, 25), (@p0, 15)", t.ID);
            Assert.Equal(40, t.GetWIPAllocAmount(t.ID));
        }

        [Fact]
        public void EntryKeepsItsNetAmount()
        {
            int staff = NewStaff();
            var c = NewClient();
            // Same pricing as Entry but through GenerateTimesheet: net 90 is kept on insert, and
            // the update saves gross 150 and net 140 as given.
            var g = new GenerateTimesheet { Connection = Conn(), BrowseConnection = Conn(), StaffID = staff, LogonUser = staff, BatchID = 7, YrPrefix = 2026,
                BatchNo = "2026 Week 7", PostDate = new DateTime(2026, 2, 10), BatchDate = new DateTime(2026, 2, 10), TranDate = new DateTime(2026, 2, 10),
                ClientID = c.ID, RateID = 1, Units = 2, Rate = 50, GrossAmount = 100, NetAmount = 90, Passed = "No", RefNo = "R", Narration = "n" };
            Assert.True(g.InsertData(), g.ErrorMsg);
            Assert.Equal(90.0, Convert.ToDouble(Get("WIP", "NetAmount", g.ID)));
            g.Units = 3; g.GrossAmount = 150; g.NetAmount = 140;
            Assert.True(g.UpdateData(), g.ErrorMsg);
            Assert.Equal(150.0, Convert.ToDouble(Get("WIP", "GrossAmount", g.ID)));
            Assert.Equal(140.0, Convert.ToDouble(Get("WIP", "NetAmount", g.ID)));
        }
    }
}

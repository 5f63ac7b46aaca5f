/*
 * Runs xUnit facts for the Communication class against the database behind Db.ConnectionString.
 * The CmFx fixture inserts a staff member and gets a client and job from RcFx.Client. It then
 * builds or inserts communications owned by that staff member. Four test classes cover different
 * areas: one record's insert, load, update and delete; read, complete, draft and history flags;
 * grid and body-text queries under scopes, campaigns and access rights; and address, signature and
 * lookup helpers. Each Communication under test gets its own SqlConnection, and the asserts pass
 * its ErrorMsg as their failure message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using VelroZo;
using Xunit;

namespace VelroZo.Tests
{
	// A staff member with a client and job, and communications the tests make for them.
	class CmFx
	{
		/// <summary>
		/// These are the keys of the fixture's rows. New uses Staff as StaffID, CreatedBy and
		/// LastChangedBy, and uses Client and Job as ClientID and JobID.
		/// </summary>
		public readonly int Staff, Client, Job;
		/// <summary>
		/// The staff member's address is the lower-cased code plus a fixed domain. New uses it as
		/// ToAddress, and the address-book fact expects to find it in FetchEMailAddresses.
		/// </summary>
		public readonly string Mail;
		/// <summary>
		/// dept is written as the staff row's DeptID and OfficeID is always 0. The department facts
		/// pass the result of inserting a Support department, and all other facts keep the default
		/// 0.
		/// </summary>
		public CmFx(int dept = 0)
		{
			string code = Db.Unique("S");
			Mail = code.ToLower() + "@example.test";
			Staff = Db.Insert("INSERT INTO Staff(Code, Name, EMail1, OfficeID, DeptID) VALUES(@p0, @p1, @p2, 0, @p3)", code, "Staff " + code, Mail, dept);
			// RcFx.Client returns the client and hands back its job through the out parameter, so
			// Job is set within this constructor.
			Client = RcFx.Client(out Job);
		}
		/// <summary>
		/// Builds an unsaved, incoming, actual and unread communication with its own connection. A
		/// null subject is replaced by the result of Db.Unique. Facts change fields such as
		/// CampaignID, MessageID or StartDate on the result before calling InsertData.
		/// </summary>
		public Communication New(string type = "E-Mail", string subject = null) => new Communication
		{
			Connection = new SqlConnection(Db.ConnectionString), StaffID = Staff, CommType = type, Direction = "In",
			Subject = subject ?? Db.Unique("Subject "), Body = "<p>Hello</p>", BodyText = "Hello", ClientID = Client, JobID = Job,
			FromAddress = "client@example.test", ToAddress = Mail, Status = "Actual", StartDate = DateTime.Now, ReadFlag = "N",
			IsNew = "No", CreatedBy = Staff, CreatedOn = DateTime.Now, LastChangedBy = Staff, LastChangedOn = DateTime.Now,
		};
		/// <summary>
		/// Inserts a communication built by New and returns its ID. An ID of 0 or less fails the
		/// fact with the object's ErrorMsg, so callers use the result without checking it.
		/// </summary>
		public int Add(string type = "E-Mail", string subject = null)
		{
			var c = New(type, subject);
			int id = c.InsertData();
			Assert.True(id > 0, c.ErrorMsg);
			return id;
		}
		/// <summary>
		/// Loads a row into a fresh object that has only a connection and an ID. A false result
		/// from FetchData fails the fact with ErrorMsg.
		/// </summary>
		public Communication Load(int id)
		{
			var c = new Communication { Connection = new SqlConnection(Db.ConnectionString), ID = id };
			Assert.True(c.FetchData(), c.ErrorMsg);
			return c;
		}
		public static object Col(string col, int id) => Db.Scalar("SELECT " + col + " FROM Communication WHERE ID=@p0", id);
		/// <summary>
		/// Returns true when any row's ID column converts to id, and false for an empty table.
		/// Convert.ToInt32 throws if an ID value is DBNull.
		/// </summary>
		public static bool Has(DataTable t, int id) => t.Rows.Cast<DataRow>().Any(r => Convert.ToInt32(r["ID"]) == id);
		// A grid whose query fails shows the error in a message box; while this lives, a timer closes it.
		public static IDisposable CloseMessages()
		{
			// A Windows Forms timer raises Tick on the thread that created it, whenever that
			// thread pumps messages. A modal message box pumps messages, so ticks keep firing
			// while a grid call is blocked inside one.
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			// ToArray copies OpenForms before the loop, because closing a form removes it from
			// that collection while it is being walked.
			timer.Tick += (s, e) => { foreach (var m in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToArray()) m.Close(); };
			timer.Start();
			// The timer is returned as IDisposable so callers can wrap the grid call in a using
			// block. Disposing the timer ends the ticks.
			return timer;
		}
	}

	public class CommunicationRecordTests
	{
		/// <summary>
		/// A single inserted row goes through every update path in turn, and each step checks the
		/// stored column through Col.
		/// </summary>
		[Fact]
		public void InsertsLoadsUpdatesAndDeletesOneRecord()
		{
			var f = new CmFx();
			int id = f.Add("Phone Call", "First call");
			var c = f.Load(id);
			Assert.Equal("First call", c.Subject);
			Assert.Equal("Phone Call", c.CommType);
			Assert.Equal(f.Job, c.JobID);
			// Only the ending is checked: the loaded client name with code is expected to close
			// with a bracket.
			Assert.EndsWith("]", c.ClientNameWithCode);
			c.Subject = "Second call";
			// UpdateData with no argument writes to the loaded ID, while UpdateData(id) names the
			// row explicitly. Both are checked against the table.
			Assert.True(c.UpdateData(), c.ErrorMsg);
			Assert.Equal("Second call", CmFx.Col("Subject", id));
			c.Body = "<p>New</p>";
			Assert.True(c.UpdateData(id), c.ErrorMsg);
			Assert.Equal("<p>New</p>", CmFx.Col("Body", id));
			// The subject and address set here must survive UpdateData_Mail, UpdateMailFromRML and
			// UpdateData_PhnAndMail, which are called in that order.
			c.Subject = "Mail"; c.ToAddress = "to@example.test";
			Assert.True(c.UpdateData_Mail(f.Staff), c.ErrorMsg);
			Assert.True(c.UpdateMailFromRML(), c.ErrorMsg);
			c.Subject = "Phone and mail";
			Assert.True(c.UpdateData_PhnAndMail(f.Staff), c.ErrorMsg);
			Assert.Equal("Phone and mail", CmFx.Col("Subject", id));
			Assert.Equal("to@example.test", CmFx.Col("ToAddress", id));
			// With scope Staff, DeleteData is expected to remove the Communication row itself, so
			// Col then finds no ID.
			Assert.True(c.DeleteData("Staff", f.Staff), c.ErrorMsg);
			Assert.Null(CmFx.Col("ID", id));
		}

		[Fact]
		public void ReturnsFalseWhenTheDatabaseCannotBeReached()
		{
			// The fact first proves that the row updates over a working connection. That way, the
			// later false results can only come from the replaced connection.
			var f = new CmFx();
			var c = f.Load(f.Add());
			Assert.True(c.UpdateData(), c.ErrorMsg);
			// From here on, every call goes through the connection Db.Down returns. Each call is
			// expected to return false rather than throw.
			c.Connection = Db.Down();
			Assert.False(c.UpdateData());
			Assert.False(c.UpdateData_PhnAndMail(f.Staff));
			Assert.False(c.UpdateData_Mail(f.Staff));
			Assert.False(c.UpdateMailFromRML());
			// SetMessageAsSent is tried on a fresh object that shares the same connection.
			Assert.False(new Communication { Connection = c.Connection }.SetMessageAsSent());
		}

		[Fact]
		public void AnIncomingMailIsStoredOnce()
		{
			var f = new CmFx();
			var first = f.New();
			first.MessageID = Db.Unique("<m") + "@x>";
			int id = first.InsertData();
			Assert.True(id > 0, first.ErrorMsg);
			// GetID looks up a mail by message id, staff and direction "In", and must return the
			// ID of the row just inserted.
			Assert.Equal(id, new Communication { Connection = new SqlConnection(Db.ConnectionString) }.GetID(first.MessageID, f.Staff, "In"));
			var again = f.New();
			again.MessageID = first.MessageID;
			// A second insert with the same MessageID is expected to be refused: InsertData
			// returns 0 and sets ErrorType to Validation.
			Assert.Equal(0, again.InsertData());
			Assert.Equal("Validation", again.ErrorType);
		}

		[Fact]
		public void DeletesATaskUnlessItBelongsToAJobPlan()
		{
			var f = new CmFx();
			// The first task has PlanID 0 and the second a nonzero PlanID. Only the first may be
			// deleted.
			int free = Db.Insert("INSERT INTO Task(StaffID, TaskType, TaskDesc, PlanID) VALUES(@p0, 'Task', 'Free', 0)", f.Staff);
			int planned = Db.Insert("INSERT INTO Task(StaffID, TaskType, TaskDesc, PlanID) VALUES(@p0, 'Task', 'Planned', 7)", f.Staff);
			var c = new Communication { Connection = new SqlConnection(Db.ConnectionString) };
			Assert.True(c.DeleteTaskData(free), c.ErrorMsg);
			// Deleting the planned task is expected to fail with a Validation error rather than a
			// database error.
			Assert.False(c.DeleteTaskData(planned));
			Assert.Equal("Validation", c.ErrorType);
			// Exactly one of the two task rows remains, and that is the planned one.
			Assert.Equal(1, RcFx.Count("Task WHERE ID IN (@p0, @p1)", free, planned));
		}

		[Fact]
		public void DeletingFromAMailMergeRemovesOnlyThatLink()
		{
			var f = new CmFx();
			int id = f.Add();
			// Two mail-merge detail rows point at the same communication: one links to the
			// fixture's client and the other to the next client ID.
			Db.Scalar("INSERT INTO CommunicationDtl(CommID, LinkType, LinkID, EMail) VALUES(@p0, 'Client/Prospects/Contacts', @p1, 'a@x.test')", id, f.Client);
			Db.Scalar("INSERT INTO CommunicationDtl(CommID, LinkType, LinkID, EMail) VALUES(@p0, 'Client/Prospects/Contacts', @p1, 'b@x.test')", id, f.Client + 1);
			var c = new Communication { Connection = new SqlConnection(Db.ConnectionString), ID = id };
			// With scope Client, DeleteData is expected to drop only the detail row linked to that
			// client. The other link and the Communication row stay.
			Assert.True(c.DeleteData("Client", f.Client), c.ErrorMsg);
			Assert.Equal(1, RcFx.Count("CommunicationDtl WHERE CommID=@p0", id));
			Assert.NotNull(CmFx.Col("ID", id));
			// FetchMailMergeAddressID takes its own connection string and is expected to return
			// the EMail of the link that remains.
			Assert.Equal("b@x.test", c.FetchMailMergeAddressID(id, f.Client + 1, "Client", Db.ConnectionString));
			Assert.True(c.FetchDataMailMerge("Client/Prospects/Contacts", f.Client + 1), c.ErrorMsg);
		}
	}

	public class CommunicationStatusTests
	{
		[Fact]
		public void SetsReadCompleteDraftFolderAndHistoryFlags()
		{
			var f = new CmFx();
			int id = f.Add("Phone Call");
			var c = new Communication { Connection = new SqlConnection(Db.ConnectionString), ID = id };
			// MakeRead is expected to set both ReadFlag and AssignToReadFlag, and to leave
			// Completed at No.
			Assert.True(c.MakeRead("Y", f.Staff), c.ErrorMsg);
			Assert.Equal("Y", CmFx.Col("ReadFlag", id));
			Assert.Equal("Y", CmFx.Col("AssignToReadFlag", id));
			Assert.Equal("No", CmFx.Col("Completed", id));
			Assert.True(c.SetAsDraft(), c.ErrorMsg);
			Assert.Equal("Draft", CmFx.Col("Status", id));
			// UpdateFolderID takes the row ID as an argument. FolderID must then hold the value
			// passed.
			Assert.True(c.UpdateFolderID(id, false, 42), c.ErrorMsg);
			Assert.Equal(42, CmFx.Col("FolderID", id));
			// The object was built with only a connection and an ID, so the change stamps are set
			// on it before MakeComplete.
			c.LastChangedBy = f.Staff; c.LastChangedOn = DateTime.Now;
			// Completing with true sets Completed to Yes and EndDate to the date passed.
			Assert.True(c.MakeComplete(DateTime.Today, true), c.ErrorMsg);
			Assert.Equal("Yes", CmFx.Col("Completed", id));
			Assert.Equal(DateTime.Today, CmFx.Col("EndDate", id));
			// A fresh object is used here. UpdateHistory("Yes") is expected to set both History
			// and AssignToHistory, and CheckStatus then reports AssignToHistory as set.
			Assert.True(new Communication { Connection = c.Connection, ID = id }.UpdateHistory("Yes"));
			Assert.Equal("Yes", CmFx.Col("History", id));
			Assert.Equal("Yes", CmFx.Col("AssignToHistory", id));
			Assert.True(new Communication { Connection = new SqlConnection(Db.ConnectionString) }.CheckStatus("AssignToHistory", id));
		}

		[Fact]
		public void SavingAMailAsCompletedStampsTheCompletionDateAndReopeningClearsIt()
		{
			var f = new CmFx();
			int id = f.Add();
			var c = f.Load(id);
			// Saving with Completed Yes through UpdateData_Mail is expected to stamp CompletedOn,
			// and saving again with No clears it back to null.
			c.Completed = "Yes";
			Assert.True(c.UpdateData_Mail(f.Staff), c.ErrorMsg);
			Assert.NotNull(CmFx.Col("CompletedOn", id));
			c.Completed = "No";
			Assert.True(c.UpdateData_Mail(f.Staff), c.ErrorMsg);
			Assert.Null(CmFx.Col("CompletedOn", id));
		}

		[Fact]
		public void CompletingToHistorySetsTheFlagOfTheUserWhoCompletesIt()
		{
			var f = new CmFx();
			// A second fixture supplies another staff member, who becomes the assignee of the
			// call.
			int other = new CmFx().Staff;
			var add = f.New("Phone Call");
			add.AssignToID = other;
			int id = add.InsertData();
			// LastChangedBy is the assignee. Completing as that user sets AssignToHistory but
			// leaves the owner's History at No, and the _ForAll variant then sets History too.
			var c = new Communication { Connection = new SqlConnection(Db.ConnectionString), ID = id, LastChangedBy = other, LastChangedOn = DateTime.Now };
			Assert.True(c.MakeCompleteAndSendToHistory(DateTime.Now), c.ErrorMsg);
			Assert.Equal("Yes", CmFx.Col("Completed", id));
			Assert.Equal("Yes", CmFx.Col("AssignToHistory", id));
			Assert.Equal("No", CmFx.Col("History", id));
			Assert.True(c.MakeCompleteAndSendToHistory_ForAll(DateTime.Now), c.ErrorMsg);
			Assert.Equal("Yes", CmFx.Col("History", id));
		}

		[Fact]
		public void CompletesATaskInTheTaskTable()
		{
			var f = new CmFx();
			int task = Db.Insert("INSERT INTO Task(StaffID, TaskType, TaskDesc, TaskStatus, PlanID) VALUES(@p0, 'Task', 'Do it', 'Open', 0)", f.Staff);
			// With CommType Task, the ID is a Task row's ID. MakeComplete and UpdateHistory are
			// expected to write TaskStatus and History in the Task table.
			var c = new Communication { Connection = new SqlConnection(Db.ConnectionString), ID = task, CommType = "Task", LastChangedBy = f.Staff, LastChangedOn = DateTime.Now };
			Assert.True(c.MakeComplete(DateTime.Now, false), c.ErrorMsg);
			Assert.True(c.UpdateHistory("Yes"), c.ErrorMsg);
			Assert.Equal("Completed", Db.Scalar("SELECT TaskStatus FROM Task WHERE ID=@p0", task));
			Assert.Equal("Yes", Db.Scalar("SELECT History FROM Task WHERE ID=@p0", task));
		}
	}

	public class CommunicationGridTests
	{
		[Fact]
		public void ListsAStaffMembersCommunicationsByType()
		{
			var f = new CmFx();
			int mail = f.Add("E-Mail"), call = f.Add("Phone Call");
			// Grid queries take their filters from the object's fields: CommType, Status and
			// StaffIDIN. arrColumns holds the column names the fact asks for.
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "E-Mail", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate", "ClientName", "StaffName" });
			// The scope is Staff with the fixture's staff ID as both the key and the current user.
			// Only the mail matches CommType E-Mail, so the call is left out.
			var t = g.FetchGridData("Staff", f.Staff, f.Staff, false, false, false);
			Assert.True(CmFx.Has(t, mail), g.ErrorMsg);
			Assert.False(CmFx.Has(t, call));
			// Several types are passed as one quoted, comma-separated string, and All
			// Communications must then list both rows.
			g.CommType = "'E-Mail', 'Phone Call'";
			t = g.FetchGridData("All Communications", f.Staff, f.Staff, false, false, false);
			Assert.True(CmFx.Has(t, mail) && CmFx.Has(t, call), g.ErrorMsg);
			g.CommType = "E-Mail";
			// The X, completed, issue-history and client-issue variants are each expected to list
			// the mail under All Communications with CommType E-Mail.
			Assert.True(CmFx.Has(g.FetchGridDataX("All Communications", 0, f.Staff, false, 0, false, 0), mail), g.ErrorMsg);
			Assert.True(CmFx.Has(g.FetchCompletedGridDataX("All Communications", 0, f.Staff, false, 0, 0), mail), g.ErrorMsg);
			Assert.True(CmFx.Has(g.FetchGridDataX("All Communications", 0, f.Staff, false, 0, "All"), mail), g.ErrorMsg);
			Assert.True(CmFx.Has(g.FetchGridDataForIssueHistory("All Communications", 0, f.Staff, false, 0, "All", 0), mail), g.ErrorMsg);
			Assert.True(CmFx.Has(g.FetchGridDataForClientIssue("All Communications", 0, f.Staff, false, 0, 0), mail), g.ErrorMsg);
		}

		[Fact]
		public void ListsTasksWithCommunicationsAndTheOtherGrids()
		{
			// The staff member gets the result of inserting a Support department as DeptID.
			var f = new CmFx(Db.Insert("INSERT INTO Department(Description) VALUES('Support')"));
			var add = f.New("Phone");
			add.CampaignID = Db.Insert("INSERT INTO Campaign(CampName) VALUES('Spring')");
			add.CommStatusID = Db.Insert("INSERT INTO CommStatus(Description) VALUES('Open')");
			int call = add.InsertData();
			// The same object is inserted again with a start date one day later, which gives a
			// second row. The campaign queries below expect that later row first.
			add.StartDate = DateTime.Now.AddDays(1);
			int later = add.InsertData();
			int task = Db.Insert("INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, 'Task', 'Follow up', 'Open', 'Actual', @p2, 0)", f.Staff, f.Client, DateTime.Now);
			// This task belongs to staff 0 and client 0. Single() on the task rows below fails if
			// it appears.
			Db.Insert("INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, PlanID) VALUES(0, 0, 'Task', 'Not theirs', 0)");
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate", "Completed" });
			var t = g.FetchGridData("Client", f.Client, f.Staff, true, false, false);
			Assert.True(CmFx.Has(t, call) && CmFx.Has(t, task), g.ErrorMsg);
			DataRow tr = t.Select("CommType = 'Task'").Single();
			// The task row is expected to come out with ReadFlag1 Y and Status Actual.
			Assert.Equal("Y Actual", tr["ReadFlag1"] + " " + tr["Status"]);
			t = g.FetchGridData("Staff", f.Staff, f.Staff, true, false, false);
			Assert.True(CmFx.Has(t, call), g.ErrorMsg);
			Assert.Equal(task, Convert.ToInt32(t.Select("CommType = 'Task'").Single()["ID"]));
			Assert.True(CmFx.Has(g.FetchGridDataX("Staff", f.Staff, f.Staff, true, f.Staff, false, 30), call), g.ErrorMsg);
			// The overload with an int in fifth place takes the campaign ID. Both the grid and the
			// body text are expected to put the later row first.
			Assert.Equal(later, Convert.ToInt32(g.FetchGridData("Campaign", 0, f.Staff, false, add.CampaignID, false).Rows[0]["ID"]));
			Assert.Equal(later, Convert.ToInt32(g.FetchBodyText("Campaign", 0, f.Staff, false, add.CampaignID, false).Rows[0]["ID"]));
			// Columns are added and removed between calls, so each query is built from the list as
			// it stands at that moment.
			g.arrColumns.Add("JobName");
			Assert.True(CmFx.Has(g.FetchGridDataForClientIssue("Client", f.Client, f.Staff, false, f.Staff, f.Client), call), g.ErrorMsg);
			g.arrColumns.Remove("StartDate");
			Assert.True(CmFx.Has(g.FetchBodyText("Staff", f.Staff, f.Staff, false), call), g.ErrorMsg);
			Assert.True(CmFx.Has(g.FetchBodyText("Staff", f.Staff, f.Staff, false, false), call), g.ErrorMsg);
		}

		[Fact]
		public void ListsAllCommunicationsAndTheHistoryWithTasks()
		{
			var f = new CmFx();
			int mail = f.Add(), filed = f.Add();
			// The second mail is moved to history. All Communications must leave it out, and
			// Communications History, with History set on the grid object, must list only it.
			Assert.True(new Communication { Connection = new SqlConnection(Db.ConnectionString), ID = filed }.UpdateHistory("Yes"));
			int task = Db.Insert("INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, 'Task', 'Call back', 'Open', 'Actual', @p2, 0)", f.Staff, f.Client, DateTime.Now);
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate" });
			// Rows are matched on both CommType and ID, because a Task row and a Communication row
			// come from different tables and can share an ID number.
			Func<DataTable, string, int, bool> has = (t, type, id) => t.Select("CommType = '" + type + "'").Any(r => Convert.ToInt32(r["ID"]) == id);
			var all = g.FetchGridData("All Communications", 0, f.Staff, true, false, false);
			Assert.True(has(all, "E-Mail", mail) && has(all, "Task", task), g.ErrorMsg);
			Assert.False(has(all, "E-Mail", filed));
			g.History = true;
			var history = g.FetchGridData("Communications History", 0, f.Staff, true, false, false);
			Assert.True(has(history, "E-Mail", filed), g.ErrorMsg);
			Assert.False(has(history, "E-Mail", mail));
		}

		[Fact]
		public void ListsTheAddressBook()
		{
			var f = new CmFx();
			string jobMail = Db.Unique("job") + "@example.test";
			// The job is given its own address. FetchEMailAddresses must return it with TableName
			// Job, next to the staff member's address.
			Db.Scalar("UPDATE Job SET EMail1=@p0 WHERE ID=@p1", jobMail, f.Job);
			var set = new Communication { Connection = new SqlConnection(Db.ConnectionString) }.FetchEMailAddresses();
			Assert.Contains(set.Tables[0].Rows.Cast<DataRow>(), r => r["Email1"].ToString() == f.Mail);
			Assert.Contains(set.Tables[0].Rows.Cast<DataRow>(), r => r["Email1"].ToString() == jobMail && r["TableName"].ToString() == "Job");
		}

		[Fact]
		public void NarrowsAStaffMembersClientIssuesToOneClient()
		{
			var f = new CmFx(Db.Insert("INSERT INTO Department(Description) VALUES('Support')"));
			int status = Db.Insert("INSERT INTO CommStatus(Description) VALUES('Open')"), job2;
			var add = f.New("Phone");
			add.CommStatusID = status;
			int mine = add.InsertData();
			// The same object is inserted again for another client and job. Passing 0 as the last
			// argument lists both rows, while passing the fixture's client lists only the first.
			add.ClientID = RcFx.Client(out job2); add.JobID = job2;
			int other = add.InsertData();
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			var t = g.FetchGridDataForClientIssue("Staff", f.Staff, f.Staff, false, f.Staff, 0);
			Assert.True(CmFx.Has(t, mine) && CmFx.Has(t, other), g.ErrorMsg);
			t = g.FetchGridDataForClientIssue("Staff", f.Staff, f.Staff, false, f.Staff, f.Client);
			Assert.True(CmFx.Has(t, mine), g.ErrorMsg);
			Assert.False(CmFx.Has(t, other), g.ErrorMsg);
		}

		[Fact]
		public void ListsTheCampaignMailOfAClientAndOfAStaffMember()
		{
			var f = new CmFx();
			var add = f.New();
			add.CampaignID = Db.Insert("INSERT INTO Campaign(CampName) VALUES('Autumn')");
			int mail = add.InsertData(), other = f.Add();
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate" });
			// Passing the campaign ID to the client and staff grids limits them to the campaign
			// mail. A plain mail of the same fixture stays out.
			var t = g.FetchGridData("Client", f.Client, f.Staff, true, add.CampaignID, false);
			Assert.True(CmFx.Has(t, mail) && !CmFx.Has(t, other), g.ErrorMsg);
			t = g.FetchGridData("Staff", f.Staff, f.Staff, false, add.CampaignID, false);
			Assert.True(CmFx.Has(t, mail) && !CmFx.Has(t, other), g.ErrorMsg);
		}

		[Fact]
		public void ListsAClientsMailAndTasksWithTheDepartmentAsTheFirstColumn()
		{
			var f = new CmFx();
			var add = f.New();
			add.CampaignID = Db.Insert("INSERT INTO Campaign(CampName) VALUES('Autumn')");
			int mail = add.InsertData();
			int task = Db.Insert("INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, 'Task', 'Follow up', 'Open', 'Actual', @p2, 0)", f.Staff, f.Client, DateTime.Now);
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			// Department is the first requested column. Both the plain and the campaign overload
			// must still return the mail and the task.
			g.arrColumns.AddRange(new[] { "Department", "Subject", "StartDate" });
			using (CmFx.CloseMessages())
			foreach (var t in new[] { g.FetchGridData("Client", f.Client, f.Staff, true, false, false), g.FetchGridData("Client", f.Client, f.Staff, true, add.CampaignID, false) })
				Assert.True(CmFx.Has(t, mail) && CmFx.Has(t, task), g.ErrorMsg);
		}

		[Fact]
		public void ListsTheSupportDeskWithItsTasksUnderTheTaskAccessRight()
		{
			var f = new CmFx(Db.Insert("INSERT INTO Department(Description) VALUES('Support')"));
			int mail = f.Add("E-Mail");
			int task = Db.Insert("INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, 'Task', 'Follow up', 'Open', 'Actual', @p2, 0)", f.Staff, f.Client, DateTime.Now.AddDays(1));
			Db.Insert("INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, PlanID) VALUES(0, 0, 'Task', 'Not theirs', 0)");
			// This ticks Just My Events/Tasks/Meetings for the access group whose ID equals the
			// fixture's staff ID.
			Db.Scalar("INSERT INTO AccessRight(AccessGroupID, AccessType, SectionName, OptionName, FunctionName, Ticked) VALUES(@p0, 'Special', 'Data Selection', 'DiaryData', 'Just My Events/Tasks/Meetings', 'Yes')", f.Staff);
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate", "StaffName" });
			var t = g.FetchGridDataSupport("Staff", f.Staff, f.Staff, true, f.Staff);
			Assert.True(CmFx.Has(t, mail), g.ErrorMsg);
			// The support grid is expected to hold exactly the task, dated a day ahead, followed
			// by the mail, and no other rows.
			Assert.Equal(new[] { task, mail }, t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ID"])));
			// The task comes first, so row 0 carries the task's ReadFlag1 and Status.
			Assert.Equal("Y Actual", t.Rows[0]["ReadFlag1"] + " " + t.Rows[0]["Status"]);
			using (CmFx.CloseMessages())
				t = g.FetchGridDataSupport("All Communications", 0, f.Staff, true, 0);
			Assert.True(CmFx.Has(t, mail) && CmFx.Has(t, task), g.ErrorMsg);
		}

		[Fact]
		public void GivesTheCampaignBodyTextOfAClientAStaffMemberAndAJob()
		{
			var f = new CmFx();
			var add = f.New();
			add.CampaignID = Db.Insert("INSERT INTO Campaign(CampName) VALUES('Winter')");
			int mail = add.InsertData(), other = f.Add();
			int task = Db.Insert("INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, 'Task', 'Follow up', 'Open', 'Actual', @p2, 0)", f.Staff, f.Client, DateTime.Now);
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate" });
			// The client campaign body text must include the client's task as well as the campaign
			// mail, while the fixture's plain mail stays out.
			var t = g.FetchBodyText("Client", f.Client, f.Staff, true, add.CampaignID, false);
			Assert.True(CmFx.Has(t, mail) && CmFx.Has(t, task) && !CmFx.Has(t, other), g.ErrorMsg);
			t = g.FetchBodyText("Staff", f.Staff, f.Staff, false, add.CampaignID, false);
			Assert.True(CmFx.Has(t, mail) && !CmFx.Has(t, other), g.ErrorMsg);
			// Job scope, like Staff, is expected to keep only the campaign mail.
			t = g.FetchBodyText("Job", f.Job, f.Staff, false, add.CampaignID, false);
			Assert.True(CmFx.Has(t, mail) && !CmFx.Has(t, other), g.ErrorMsg);
			t = g.FetchBodyText("Campaign", 0, f.Staff, true, add.CampaignID, false);
			Assert.True(CmFx.Has(t, mail) && CmFx.Has(t, task), g.ErrorMsg);
		}

		[Fact]
		public void ListsACampaignWithTheTasksOfItsStaffMember()
		{
			// o is a second fixture. Its task must show in the campaign grid but not in f's staff
			// grid.
			CmFx f = new CmFx(), o = new CmFx();
			var add = f.New();
			add.CampaignID = Db.Insert("INSERT INTO Campaign(CampName) VALUES('Winter')");
			int mail = add.InsertData(), other = f.Add();
			string task = "INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, 'Task', 'Call back', 'Open', 'Actual', @p2, 0)";
			int mine = Db.Insert(task, f.Staff, f.Client, DateTime.Now), theirs = Db.Insert(task, o.Staff, o.Client, DateTime.Now);
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate" });
			Func<DataTable, string, int, bool> has = (t, type, id) => t.Select("CommType = '" + type + "'").Any(r => Convert.ToInt32(r["ID"]) == id);
			var staff = g.FetchGridData("Staff", f.Staff, f.Staff, true, add.CampaignID, false);
			Assert.True(has(staff, "E-Mail", mail) && !has(staff, "E-Mail", other) && has(staff, "Task", mine), g.ErrorMsg);
			Assert.False(has(staff, "Task", theirs));
			// The one task row in the staff grid is expected to carry ReadFlag1 Y.
			Assert.Equal("Y", staff.Select("CommType = 'Task'").Single()["ReadFlag1"]);
			var camp = g.FetchGridData("Campaign", 0, f.Staff, true, add.CampaignID, false);
			Assert.True(has(camp, "E-Mail", mail) && has(camp, "Task", mine) && has(camp, "Task", theirs), g.ErrorMsg);
		}

		[Fact]
		public void GivesAStaffMembersBodyTextWithTheirOwnTasks()
		{
			CmFx f = new CmFx(), f2 = new CmFx();
			int mail = f.Add();
			string sql = "INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, 'Task', 'Follow up', 'Open', 'Actual', @p2, 0)";
			// f's task is a day old, and the other staff member's task is two days ahead.
			int task = Db.Insert(sql, f.Staff, f.Client, DateTime.Now.AddDays(-1));
			Db.Insert(sql, f2.Staff, f2.Client, DateTime.Now.AddDays(2));
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate" });
			var t = g.FetchBodyText("Staff", f.Staff, f.Staff, true, false);
			Assert.True(CmFx.Has(t, mail), g.ErrorMsg);
			// Only f's rows appear: the mail, which started now, comes before the task from a day
			// back.
			Assert.Equal(new[] { mail, task }, t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ID"])));
		}

		[Fact]
		public void GivesAllCommunicationsAndTheHistoryAsBodyText()
		{
			var f = new CmFx();
			int mail = f.Add(), filed = f.Add();
			Assert.True(new Communication { Connection = new SqlConnection(Db.ConnectionString), ID = filed }.UpdateHistory("Yes"));
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate" });
			var t = g.FetchBodyText("All Communications", 0, f.Staff, false);
			Assert.True(CmFx.Has(t, mail) && !CmFx.Has(t, filed), g.ErrorMsg);
			g.History = true;
			t = g.FetchBodyText("Communications History", 0, f.Staff, false);
			Assert.True(CmFx.Has(t, filed) && !CmFx.Has(t, mail), g.ErrorMsg);
		}

		[Fact]
		public void ListsAndGivesTheTasksOfAClientAJobAndASupplierNewestFirst()
		{
			var f = new CmFx();
			int supplier = Db.Insert("INSERT INTO Supplier(Code) VALUES(@p0)", Db.Unique("S")), camp = Db.Insert("INSERT INTO Campaign(CampName) VALUES('Winter')");
			string sql = "INSERT INTO Task(StaffID, ClientID, JobID, SupplierID, TaskType, TaskDesc, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, @p2, @p3, 'Task', 'Follow up', 'Open', 'Actual', @p4, 0)";
			// Two tasks for the same client, job and supplier start a day apart.
			int older = Db.Insert(sql, f.Staff, f.Client, f.Job, supplier, DateTime.Now.AddDays(-1)), newer = Db.Insert(sql, f.Staff, f.Client, f.Job, supplier, DateTime.Now.AddDays(1));
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "Task", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate", "ClientName", "StaffName", "CommType1", "JobName" });
			// Each scope, through the grid and the body text, with and without the campaign, must
			// return exactly these two tasks, newest first.
			foreach (var (scope, id) in new[] { ("Client", f.Client), ("Job", f.Job), ("Supplier", supplier) })
				foreach (var t in new[] { g.FetchGridData(scope, id, f.Staff, false, false, false), g.FetchBodyText(scope, id, f.Staff, false, false), g.FetchGridData(scope, id, f.Staff, false, camp, false), g.FetchBodyText(scope, id, f.Staff, false, camp, false) })
					Assert.Equal(new[] { newer, older }, t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ID"])));
		}

		[Fact]
		public void ListsAndGivesOnlyTheClientsTasksUnderAnOrTaskAccessRight()
		{
			CmFx f = new CmFx(), o = new CmFx();
			// With this access right, only f's own tasks on f's client count.
			Db.Scalar("INSERT INTO AccessRight(AccessGroupID, AccessType, SectionName, OptionName, FunctionName, Ticked) VALUES(@p0, 'Special', 'Data Selection', 'DiaryData', 'Just My Events/Tasks/Meetings', 'Yes')", f.Staff);
			string sql = "INSERT INTO Task(StaffID, AssignToID, ClientID, JobID, TaskType, TaskDesc, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, @p2, @p3, 'Task', 'Follow up', 'Open', 'Actual', @p4, 0)";
			int older = Db.Insert(sql, f.Staff, 0, f.Client, f.Job, DateTime.Now.AddDays(-1)), newer = Db.Insert(sql, f.Staff, 0, f.Client, f.Job, DateTime.Now);
			// This is o's task assigned to f on o's client, followed by o's task on f's client.
			// Both are expected to stay out of every list below.
			Db.Insert(sql, o.Staff, f.Staff, o.Client, o.Job, DateTime.Now.AddDays(1));
			Db.Insert(sql, o.Staff, 0, f.Client, f.Job, DateTime.Now.AddDays(1));
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "Task", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate", "ClientName", "StaffName", "CommType1", "JobName" });
			foreach (var (scope, id) in new[] { ("Client", f.Client), ("Job", f.Job) })
				foreach (var t in new[] { g.FetchGridData(scope, id, f.Staff, false, false, false), g.FetchBodyText(scope, id, f.Staff, false, false), g.FetchGridData(scope, id, f.Staff, false, 0, false), g.FetchBodyText(scope, id, f.Staff, false, 0, false) })
					Assert.Equal(new[] { newer, older }, t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ID"])));
		}

		[Fact]
		public void ListsAndGivesATaskTypeForAStaffMemberAndAllCommunicationsUnderTheTaskAccessRight()
		{
			CmFx f = new CmFx(), o = new CmFx();
			Db.Scalar("INSERT INTO AccessRight(AccessGroupID, AccessType, SectionName, OptionName, FunctionName, Ticked) VALUES(@p0, 'Special', 'Data Selection', 'DiaryData', 'Just My Events/Tasks/Meetings', 'Yes')", f.Staff);
			string sql = "INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, 'Task', 'Follow up', 'Open', 'Actual', @p2, 0)";
			// One task each for f and o, both started now.
			int mine = Db.Insert(sql, f.Staff, f.Client, DateTime.Now), theirs = Db.Insert(sql, o.Staff, o.Client, DateTime.Now);
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "Task", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate" });
			// With CommType Task, the Staff and All Communications scopes must show f's task and
			// hide o's, in every overload.
			foreach (var scope in new[] { "Staff", "All Communications" })
				foreach (var t in new[] { g.FetchGridData(scope, f.Staff, f.Staff, false, false, false), g.FetchBodyText(scope, f.Staff, f.Staff, false, false), g.FetchGridData(scope, f.Staff, f.Staff, false, 0, false), g.FetchBodyText(scope, f.Staff, f.Staff, false, 0, false) })
					Assert.True(CmFx.Has(t, mine) && !CmFx.Has(t, theirs), scope + " " + g.ErrorMsg);
			g.CommType = "";
			// With CommType cleared, the Staff body text with the fourth argument true is still
			// expected to keep o's task out.
			var union = g.FetchBodyText("Staff", f.Staff, f.Staff, true, 0, false);
			Assert.True(CmFx.Has(union, mine) && !CmFx.Has(union, theirs), g.ErrorMsg);
		}

		[Fact]
		public void ListsAndGivesAllCommunicationsWithTasksMergedInUnderTheTaskAccessRight()
		{
			CmFx f = new CmFx(), o = new CmFx();
			Db.Scalar("INSERT INTO AccessRight(AccessGroupID, AccessType, SectionName, OptionName, FunctionName, Ticked) VALUES(@p0, 'Special', 'Data Selection', 'DiaryData', 'Just My Events/Tasks/Meetings', 'Yes')", f.Staff);
			string sql = "INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, TaskNotes, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, 'Task', @p2, @p2, 'Open', 'Actual', @p3, 0)";
			// Each task's description and notes carry a text from Db.Unique, and rows are matched
			// by these texts rather than by ID.
			string mine = Db.Unique("Mine "), theirs = Db.Unique("Theirs ");
			Db.Insert(sql, f.Staff, f.Client, mine, DateTime.Now); Db.Insert(sql, o.Staff, o.Client, theirs, DateTime.Now);
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate" });
			// The task's description or notes is the Subject or BodyText of its row.
			Func<DataTable, string, bool> has = (t, text) => t.Rows.Cast<DataRow>().Any(r => r.ItemArray.Contains(text));
			// Both an empty CommType and Task are tried. Campaign is called only through the
			// overloads that take a campaign ID.
			foreach (var type in new[] { "", "Task" })
			{
				g.CommType = type;
				foreach (var scope in new[] { "All Communications", "Communications History", "Campaign" })
					foreach (var t in scope == "Campaign" ? new[] { g.FetchGridData(scope, 0, f.Staff, true, 0, false), g.FetchBodyText(scope, 0, f.Staff, true, 0, false) }
						: new[] { g.FetchGridData(scope, 0, f.Staff, true, false, false), g.FetchBodyText(scope, 0, f.Staff, true, false), g.FetchGridData(scope, 0, f.Staff, true, 0, false), g.FetchBodyText(scope, 0, f.Staff, true, 0, false) })
						Assert.True(has(t, mine) && !has(t, theirs), type + " " + scope + " " + g.ErrorMsg);
				// Even when asking for o's staff list, f's access right is expected to hide o's
				// task.
				foreach (var t in new[] { g.FetchGridData("Staff", o.Staff, f.Staff, true, 0, false), g.FetchBodyText("Staff", o.Staff, f.Staff, true, 0, false) })
					Assert.False(has(t, theirs), g.ErrorMsg);
			}
		}

		[Fact]
		public void GivesTheCampaignBodyTextWithTasksAndTheDepartmentColumn()
		{
			var f = new CmFx();
			var add = f.New();
			add.CampaignID = Db.Insert("INSERT INTO Campaign(CampName) VALUES('Winter')");
			int mail = add.InsertData();
			string sql = "INSERT INTO Task(StaffID, ClientID, TaskType, TaskDesc, TaskStatus, DraftActual, StartDateTime, PlanID) VALUES(@p0, @p1, 'Task', 'Follow up', 'Open', 'Actual', @p2, 0)";
			int older = Db.Insert(sql, f.Staff, f.Client, DateTime.Now.AddDays(-1)), newer = Db.Insert(sql, f.Staff, f.Client, DateTime.Now.AddDays(1));
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			g.arrColumns.AddRange(new[] { "Subject", "StartDate", "ClientName", "StaffName", "Department" });
			var t = g.FetchBodyText("Client", f.Client, f.Staff, true, add.CampaignID, false);
			// The client campaign body text must list the task a day ahead first, then the mail,
			// then the task a day back.
			Assert.Equal(new[] { newer, mail, older }, t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ID"])));
		}

		[Fact]
		public void ListsTheHistoryOfOneIssue()
		{
			var f = new CmFx();
			int first = f.Add(), reply = f.Add(), other = f.Add();
			// IncidentNo is set to the first row's ID as text on the first mail and its reply. The
			// third mail gets its own number.
			Db.Scalar("UPDATE Communication SET IncidentNo=@p0 WHERE ID IN (@p1, @p2)", first.ToString(), first, reply);
			Db.Scalar("UPDATE Communication SET IncidentNo=@p0 WHERE ID=@p1", other.ToString(), other);
			var g = new Communication { Connection = new SqlConnection(Db.ConnectionString), CommType = "", Status = "", StaffIDIN = "" };
			var t = g.FetchGridDataForIssueHistory("All Communications", 0, f.Staff, false, 0, "All", first);
			// Only the first mail and its reply are expected, compared after sorting by ID, so the
			// query's own order does not matter.
			Assert.Equal(new[] { first, reply }, t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ID"])).OrderBy(id => id));
		}
	}

	public class CommunicationLookupTests
	{
		[Fact]
		public void MatchesAddressesToJobsClientsAndGroups()
		{
			var f = new CmFx();
			string jobMail = Db.Unique("job") + "@example.test";
			Db.Scalar("UPDATE Job SET EMail1=@p0 WHERE ID=@p1", jobMail, f.Job);
			var found = new Communication { Connection = new SqlConnection(Db.ConnectionString) };
			// The address carries a trailing display name. SetOtherIDs is expected to fill
			// ClientID and JobID from the job whose EMail1 matches, and the object is passed as
			// its own second argument.
			found.SetOtherIDs(jobMail + " (Someone)", found);
			Assert.Equal(f.Client, found.ClientID);
			Assert.Equal(f.Job, found.JobID);
			var o = new CmFx();
			string otherMail = Db.Unique("job") + "@example.test";
			Db.Scalar("UPDATE Job SET EMail1=@p0 WHERE ID=@p1", otherMail, o.Job);
			var bracketed = new Communication { Connection = new SqlConnection(Db.ConnectionString) };
			// An address wrapped in angle brackets is expected to match the same way.
			bracketed.SetOtherIDs("<" + otherMail + ">", bracketed);
			Assert.Equal(o.Job, bracketed.JobID);
			string group = Db.Unique("Group");
			// Two EMailGroup rows share one group name. DesolveEMailGroup must replace the group
			// name with its members and keep the plain address, compared after sorting.
			Db.Scalar("INSERT INTO EMailGroup(GroupName, ContactEMail) VALUES(@p0, 'x@a.test') INSERT INTO EMailGroup(GroupName, ContactEMail) VALUES(@p0, 'y@a.test')", group);
			Assert.Equal("x@a.test,y@a.test,z@a.test", string.Join(",", found.DesolveEMailGroup(group + ", z@a.test").Split(',').OrderBy(x => x)));
		}

		[Fact]
		public void MatchesTheClientPastAJobContactWhoseJobIsGone()
		{
			var f = new CmFx();
			string mail = Db.Unique("client") + "@example.test";
			// A job contact holds the address, but its job is then deleted, while the client
			// itself holds the same address. SetOtherIDs must still land on the client.
			int gone = Db.Insert("INSERT INTO Job(ClientID, Code, Name) VALUES(@p0, @p1, 'Old')", f.Client, Db.Unique("J"));
			Db.Scalar("INSERT INTO Contact(Type, RefID, NameID, EMail1) VALUES('Job', @p0, @p1, @p2)", gone, Db.Insert("INSERT INTO Name(Name) VALUES('Old contact')"), mail);
			Db.Scalar("DELETE FROM Job WHERE ID=@p0", gone);
			Db.Scalar("UPDATE Client SET EMail1=@p0 WHERE ID=@p1", mail, f.Client);
			var found = new Communication { Connection = new SqlConnection(Db.ConnectionString) };
			found.SetOtherIDs(mail, found);
			Assert.Equal(f.Client, found.ClientID);
		}

		[Fact]
		public void LooksUpSignaturesNamesAndAddresses()
		{
			var f = new CmFx();
			int sig = Db.Insert("INSERT INTO MailSignature(StaffID, SignatureTextHTML, IsDefault) VALUES(@p0, '<b>Regards</b>', 'Yes')", f.Staff);
			var c = new Communication { Connection = new SqlConnection(Db.ConnectionString) };
			// Both comm types are inserted only if Private is missing, so repeated runs leave one
			// Private row for GetPrivateCallTypeID to return.
			Db.Scalar("IF NOT EXISTS (SELECT ID FROM CommType WHERE Description='Private') INSERT INTO CommType(Description) VALUES('Call'), ('Private')");
			Assert.Equal(Db.Scalar("SELECT ID FROM CommType WHERE Description='Private'"), c.GetPrivateCallTypeID());
			// A default signature exists for the staff member, so both GetDefaultSignature
			// overloads and GetSignature by ID return its HTML.
			Assert.Equal("<b>Regards</b>", c.GetDefaultSignature(f.Staff));
			Assert.Equal("<b>Regards</b>", c.GetDefaultSignature(f.Staff, true));
			Assert.Equal("<b>Regards</b>", c.GetSignature(sig));
			string code = Db.Scalar("SELECT Code FROM Client WHERE ID=@p0", f.Client).ToString();
			// The fact passes "Name " plus the client's code as the name. GetClientCode is
			// expected to return the code, and GetClientIDByCodeAndName the client.
			Assert.Equal(code, c.GetClientCode("Name " + code));
			Assert.Equal(f.Client, c.GetClientIDByCodeAndName("Name " + code, code));
			Db.Scalar("UPDATE Job SET EMail1=@p0 WHERE ID=@p1", f.Mail, f.Job);
			Assert.Equal(f.Mail, c.GetEMailAddress("Job", f.Job));
			// A table argument with extra SQL text after it is expected to give an empty string.
			Assert.Equal("", c.GetEMailAddress("Job; DROP TABLE Job", f.Job));
		}

		[Fact]
		public void FindsMailsToReorganiseThroughAConnectionString()
		{
			var f = new CmFx();
			var add = f.New();
			add.StartDate = new DateTime(2019, 3, 4);
			int id = add.InsertData();
			// This object has no Connection set, because these methods take the connection string
			// as an argument.
			var c = new Communication();
			Assert.Contains(c.FetchEMailStartDates(Db.ConnectionString, "Yearly").Rows.Cast<DataRow>(), r => (int)r["Years"] == 2019);
			Assert.Contains(c.FetchEMailStartDates(Db.ConnectionString, "Monthly").Rows.Cast<DataRow>(), r => (int)r["Years"] == 2019 && (int)r["Months"] == 3);
			Assert.True(CmFx.Has(c.FetchEMailsToReOrganise(Db.ConnectionString), id));
			// The Daily period is expected to give null rather than a table.
			Assert.Null(c.FetchEMailStartDates(Db.ConnectionString, "Daily"));
		}
	}
}

/*
 * Integration tests that drive the job, category, work-code, recurring-job, work-plan, rate,
 * expense, licence, workflow and recurring-bill classes against a database. Each test inserts its
 * own rows, calls the class under test, then reads the tables back with direct SQL to confirm the
 * effect. JobTests holds the shared helpers: NewRef gives random reference numbers and NewJob
 * inserts a job, and the other test classes reuse both. Many tests also check record locking
 * between two user IDs, and check that calls on a connection that cannot reach the server return
 * false rather than throw.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using VelroZo;

namespace VelroZo.Tests
{
	/// <summary>
	/// Covers the job record lifecycle, partner lookups, locking, code rules and grid filters; its
	/// two helpers are internal so the other test classes in this namespace can build jobs the same
	/// way.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// One generator is shared by all tests; Random is not thread-safe and xUnit runs test
		/// classes in parallel, so every call goes through the lock in NewRef.
		/// </summary>
		static readonly Random Rnd = new Random();
		/// <summary>
		/// Returns a value from 100000000 up to 1999999999, since Next excludes its upper bound;
		/// two calls can still repeat, though rarely.
		/// </summary>
		internal static int NewRef() { lock (Rnd) return Rnd.Next(100000000, 2000000000); }

		/// <summary>
		/// Inserts a job on a connection of its own, with the given client, code and optional first
		/// address, and a Name of "Job " followed by the code. If the insert is refused, the
		/// calling test fails with the object's ErrorMsg. The returned object keeps its connection,
		/// so callers can go on to update, lock or delete through it.
		/// </summary>
		internal static Job NewJob(int clientID, string code, int addrID = 0)
		{
			var j = new Job { Connection = Db.Open(), ClientID = clientID, Code = code, Name = "Job " + code, AddrID1 = addrID, UserID = 1 };
			Assert.True(j.InsertData(), j.ErrorMsg);
			return j;
		}

		/// <summary>
		/// Takes one job from insert to delete: an address, the job, a name and a contact are
		/// linked by ID. The job is read back, shown in a grid and renamed, then deleted. After the
		/// delete, the linked address, contact and name rows are expected to be gone too.
		/// </summary>
		[Fact]
		public void AddLoadGridUpdateDelete()
		{
			var conn = Db.Open();
			var addr = new Address { Connection = conn, Address11 = "1 Main St", City1 = "Cork", UserID = 1 };
			Assert.True(addr.InsertData(), addr.ErrorMsg);
			int client = NewRef();
			var job = NewJob(client, Db.Unique("J"), addr.ID);
			var name = new NameMaster { Connection = conn, Name = "Ann Contact" };
			Assert.True(name.InsertData(), name.ErrorMsg);
			var cont = new Contacts { Connection = conn, RefID = job.ID, Type = "Job", NameID = name.ID, Name = name.Name };
			Assert.True(cont.InsertData(), cont.ErrorMsg);

			var read = new Job { Connection = conn, ID = job.ID };
			Assert.True(read.FetchData(), read.ErrorMsg);
			// Values read back are trimmed before comparing, so trailing padding from the database
			// does not fail the check; the file does this throughout.
			Assert.Equal(job.Code, read.Code.Trim());
			// Addr11 on the read job is expected to carry the Address11 given to the linked
			// address, so FetchData brings address fields in through AddrID1.
			Assert.Equal("1 Main St", read.Addr11.Trim());

			var grid = new Job { Connection = conn, ClientID = client };
			grid.arrColumns.Add("City1");
			// The grid is for a fresh random client, so it holds only this job and Single can be
			// asserted. A column added to arrColumns comes back in the table, while ClientName is
			// expected to be absent from this view.
			DataTable dt = grid.FetchGridData("Staffwise", 0);
			Assert.Single(dt.Rows);
			Assert.Equal("Cork", dt.Rows[0]["City1"].ToString().Trim());
			Assert.False(dt.Columns.Contains("ClientName"));

			read.Name = "Renamed";
			Assert.True(read.UpdateData(), read.ErrorMsg);
			// The new name is checked straight in the Job table, so the assertion does not depend
			// on FetchData.
			Assert.Equal("Renamed", Db.Scalar("SELECT Name FROM Job WHERE ID=@p0", job.ID).ToString().Trim());

			Assert.True(read.DeleteData(), read.ErrorMsg);
			// Deleting the job is expected to remove, along with it, its address, the contact
			// whose RefID is the job, and that contact's name row.
			Assert.Null(Db.Scalar("SELECT ID FROM Job WHERE ID=@p0", job.ID));
			Assert.Null(Db.Scalar("SELECT ID FROM Address WHERE ID=@p0", addr.ID));
			Assert.Null(Db.Scalar("SELECT ID FROM Contact WHERE ID=@p0", cont.ID));
			Assert.Null(Db.Scalar("SELECT ID FROM Name WHERE ID=@p0", name.ID));
		}

		/// <summary>
		/// A staff row with no partner must give blank text from all four partner lookups, on both
		/// Job and RecurringJob; each result is trimmed, so padded blanks count as empty.
		/// </summary>
		[Fact]
		public void PartnerOfStaffWithoutOneIsBlank()
		{
			int alone = Db.Insert("INSERT INTO Staff (Code, Name) VALUES (@p0, 'Alone')", Db.Unique("S"));
			var j = new Job { Connection = Db.Open() };
			var rj = new RecurringJob { Connection = Db.Open() };
			Assert.Equal(new[] { "", "", "", "" }, new[] { j.GetPartner(alone), j.GetPartnerCodeAndName(alone), rj.GetPartner(alone), rj.GetPartnerCodeAndName(alone) }.Select(x => x.Trim()));
		}

		/// <summary>
		/// Two Job objects with the same ID but different UserID values compete for one lock. The
		/// second is refused with a message naming the job, and gets the lock once the first
		/// releases it. The last line releases it so the lock does not outlive the test.
		/// </summary>
		[Fact]
		public void LockRefusesSecondUser()
		{
			var a = NewJob(NewRef(), Db.Unique("L"));
			Assert.True(a.SetLock(), a.ErrorMsg);
			var b = new Job { Connection = Db.Open(), ID = a.ID, UserID = 2 };
			Assert.False(b.SetLock());
			// The refusal message is expected to contain the Name of the job that holds the lock.
			Assert.Contains(a.Name, b.ErrorMsg);
			Assert.True(a.ReleaseLock());
			Assert.True(b.SetLock(), b.ErrorMsg);
			b.ReleaseLock();
		}

		/// <summary>
		/// Checks the code rules, the next-number lookup, the duplicate check, the manager grid
		/// filter, and the link that blocks deleting a previous-year job.
		/// </summary>
		[Fact]
		public void RulesCodesAndDeleteChecks()
		{
			var conn = Db.Open();
			// A code made of a single space is expected to be refused by InsertData.
			Assert.False(new Job { Connection = conn, Code = " ", Name = "X" }.InsertData());
			int client = NewRef();
			string pre = Db.Unique("N");
			NewJob(client, pre + "7");
			var prev = NewJob(client, pre + "12");
			NewJob(client, pre + "X3");
			// With the suffixes 7, 12 and X3 under the same prefix for this client,
			// GetUniqueNumber is expected to return 12; the X3 code does not change the answer.
			Assert.Equal("12", new Job { Connection = conn }.GetUniqueNumber(pre, client));
			// The code with suffix 7 belongs to a job other than prev, so passing prev.ID as the
			// ID to skip still finds a duplicate.
			Assert.True(prev.IsDuplicateJobCode(client, pre + "7", prev.ID));

			var next = NewJob(client, pre + "13");
			// Setting PrevYrJobID makes next point at prev; both values reach the database only
			// with the UpdateData call below.
			next.PrevYrJobID = prev.ID; next.ManagerID = 77;
			var grid = new Job { Connection = conn, ClientID = client };
			// Manager 0 is expected to give all four of this client's jobs: suffixes 7, 12, X3 and
			// 13.
			Assert.Equal(4, grid.FetchGridData("Managerwise", 0).Rows.Count);
			Assert.True(next.UpdateData(), next.ErrorMsg);
			// After the update, manager 77 is expected to match only the job with suffix 13, read
			// through the JobCode column.
			Assert.Equal(pre + "13", grid.FetchGridData("Managerwise", 77).Rows.Cast<DataRow>().Single()["JobCode"].ToString().Trim());
			// prev is now named by next's PrevYrJobID, so its delete is refused with a message
			// containing Linked.
			Assert.False(prev.DeleteData());
			Assert.Contains("Linked", prev.ErrorMsg);

			var addr = new Address { Connection = conn, Address11 = "2 Side St", UserID = 1 };
			Assert.True(addr.InsertData(), addr.ErrorMsg);
			var other = NewJob(client, pre + "14", addr.ID);
			// The four-argument DeleteData is called on a blank object with the job and address
			// IDs passed in, and is expected to remove both rows; zeros are passed for the last
			// two arguments.
			Assert.True(new Job { Connection = conn }.DeleteData(other.ID, addr.ID, 0, 0));
			Assert.Null(Db.Scalar("SELECT ID FROM Job WHERE ID=@p0", other.ID));
			Assert.Null(Db.Scalar("SELECT ID FROM Address WHERE ID=@p0", addr.ID));
		}

		/// <summary>
		/// Checks manager filtering through the three- and four-argument FetchGridData overloads.
		/// Only the job given the manager should come back for this client, while a client filter
		/// with no view type returns both of the client's jobs.
		/// </summary>
		[Fact]
		public void GridOverloadsWithArchitectKeepOnlyTheFilteredJobs()
		{
			int client = NewRef(), manager = NewRef();
			var mine = NewJob(client, Db.Unique("G"));
			NewJob(client, Db.Unique("G"));
			mine.ManagerID = manager;
			Assert.True(mine.UpdateData(), mine.ErrorMsg);
			var grid = new Job { Connection = Db.Open() };
			// This grid has no ClientID set, so each table is narrowed to this test's client with
			// Select before the IDs are compared.
			foreach (DataTable dt in new[] { grid.FetchGridData("Managerwise", manager, ""), grid.FetchGridData("Managerwise", manager, "", 0) })
				Assert.Equal(new[] { mine.ID.ToString() }, dt.Select("ClientID = '" + client + "'").Select(r => r["ID"].ToString()));
			// Passing the client as the fourth argument, with an empty view type and manager 0, is
			// expected to give both of its jobs.
			Assert.Equal(2, grid.FetchGridData("", 0, "", client).Rows.Count);
		}
	}

	/// <summary>
	/// Job types and job categories; as the ID lookup below shows, a job type's row is stored in
	/// the JobCategory table, and both classes rename through OldDescription.
	/// </summary>
	public class JobTypeCategoryTests
	{
		[Fact]
		public void JobTypeMaintainServicesAndLock()
		{
			string d = Db.Unique("T");
			var t = new JobType { Connection = Db.Open(), Description = d, Services = "Audit;Tax", UserID = 1 };
			Assert.True(t.InsertData(), t.ErrorMsg);
			// The ID is read from JobCategory by description before the calls that need it.
			t.ID = Convert.ToInt32(Db.Scalar("SELECT ID FROM JobCategory WHERE Description=@p0", d));
			// GetServices on a second object is looked up by Description alone and returns the
			// semicolon-separated list as stored.
			Assert.Equal("Audit;Tax", new JobType { Connection = Db.Open(), Description = d }.GetServices());
			t.OldDescription = d; t.Description = d + "B";
			Assert.True(t.UpdateData(), t.ErrorMsg);
			var r = new JobType { Connection = Db.Open() };
			Assert.True(r.FetchData(t.ID)); Assert.Equal(d + "B", r.Description.Trim());

			Assert.True(t.SetLock(), t.ErrorMsg);
			// Another user can lock the next ID while t holds its own, so locks are held per ID.
			var other = new JobType { Connection = Db.Open(), ID = t.ID + 1, UserID = 2 };
			Assert.True(other.SetLock(), other.ErrorMsg);
			other.ReleaseLock();
			other.ID = t.ID;
			// The same other user is refused on t's ID while t holds that lock.
			Assert.False(other.SetLock());
			Assert.True(t.ReleaseLock());
			Assert.True(t.DeleteData(), t.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM JobCategory WHERE ID=@p0", t.ID));
			// After the delete, FetchData on the removed ID is expected to report false.
			Assert.False(r.FetchData(t.ID));
			// The connection string has its password changed, so logging in fails, and InsertData
			// is expected to return false instead of throwing.
			var down = new JobType { Connection = new System.Data.SqlClient.SqlConnection(Db.ConnectionString.Replace("password=relate", "password=wrong")), Description = d };
			Assert.False(down.InsertData());
		}

		[Fact]
		public void JobCategoryAddRenameListDelete()
		{
			string d = Db.Unique("C");
			var c = new JobCategory { Connection = Db.Open(), Description = d, UserID = 1 };
			Assert.True(c.InsertData(), c.ErrorMsg);
			// A second insert with the same description is refused with a fixed message.
			Assert.False(c.InsertData());
			Assert.Equal("This category already exists", c.ErrorMsg);
			c.OldDescription = d; c.Description = d + "B";
			Assert.True(c.UpdateData(), c.ErrorMsg);
			// FetchData fills the DevExpress checked list box with descriptions and the ArrayList
			// with IDs in the same order, so an item's index in the box finds its ID.
			var box = new DevExpress.XtraEditors.CheckedListBoxControl();
			var ids = new System.Collections.ArrayList();
			Assert.True(c.FetchData(box, ids));
			int i = box.Items.IndexOf(d + "B");
			Assert.True(i >= 0);
			c.ID = Convert.ToInt32(ids[i]);
			// With ID set, the parameterless FetchData returns the description.
			Assert.Equal(d + "B", c.FetchData());
			Assert.True(c.DeleteData(), c.ErrorMsg);
			// Deleting an ID that is already gone fails with Category not Found.
			Assert.False(c.DeleteData());
			Assert.Equal("Category not Found", c.ErrorMsg);
		}
	}

	/// <summary>
	/// Activities, cost centres and posting-status lookups.
	/// </summary>
	public class WorkCodesTests
	{
		[Fact]
		public void ActivityMaintainAndInUseCheck()
		{
			string code = Db.Unique("A");
			var a = new Activity { Connection = Db.Open(), Code = code, Description = "Audit work", UserID = 1 };
			Assert.True(a.InsertData(), a.ErrorMsg);
			a.ID = Convert.ToInt32(Db.Scalar("SELECT ID FROM Activity WHERE Code=@p0", code));
			// GetMaxID must be at least the new activity's ID.
			Assert.True(a.GetMaxID() >= a.ID);
			a.Description = "Tax work";
			Assert.True(a.UpdateData(), a.ErrorMsg);
			var r = new Activity { Connection = Db.Open(), ID = a.ID };
			// FetchData is given an empty string; the ID set on the object selects the row.
			r.FetchData("");
			Assert.Equal("Tax work", r.Description.Trim());
			// IsTransactionExist turns true once a WIP row names the activity. The row is removed
			// again, so the delete that follows runs with no WIP row naming the activity.
			Assert.False(a.IsTransactionExist());
			Db.Scalar("INSERT INTO WIP (ActivityID) VALUES (@p0)", a.ID);
			Assert.True(a.IsTransactionExist());
			Db.Scalar("DELETE FROM WIP WHERE ActivityID=@p0", a.ID);
			Assert.True(a.DeleteData(), a.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM Activity WHERE ID=@p0", a.ID));
		}

		[Fact]
		public void CostCentreMaintainAndDeleteChecks()
		{
			string code = Db.Unique("CC");
			// Other tests name cost centre 1 as a bare number: a row of its own keeps ID 1 from this one.
			Db.Scalar("INSERT INTO CostCentre (Code) VALUES (@p0)", Db.Unique("CC"));
			var c = new CostCentre { Connection = Db.Open(), Code = code, Description = "Dublin", UserID = 1 };
			Assert.True(c.InsertData(), c.ErrorMsg);
			c.ID = Convert.ToInt32(Db.Scalar("SELECT ID FROM CostCentre WHERE Code=@p0", code));
			c.Description = "Cork";
			Assert.True(c.UpdateData(), c.ErrorMsg);
			var r = new CostCentre { Connection = Db.Open(), ID = c.ID };
			r.FetchData("");
			Assert.Equal("Cork", r.Description.Trim());
			// The cost centre is deletable while no job uses it; ErrorMsg is passed as the failure
			// message.
			Assert.True(c.IsCostCentreDeletable(c.ID), c.ErrorMsg);
			var j = JobTests.NewJob(JobTests.NewRef(), Db.Unique("J"));
			j.CostCentreID = c.ID;
			Assert.True(j.UpdateData(), j.ErrorMsg);
			// Once a job points at the cost centre through CostCentreID, the check fails with the
			// message below.
			Assert.False(c.IsCostCentreDeletable(c.ID));
			Assert.Equal("This Cost Centre has been used in Jobs, cannot delete", c.ErrorMsg);
			// The job is deleted first, so the cost centre delete runs with no job using it.
			Assert.True(j.DeleteData(), j.ErrorMsg);
			Assert.True(c.DeleteData(), c.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM CostCentre WHERE ID=@p0", c.ID));
		}

		/// <summary>
		/// Posting-status lookups for a job, a client, a WIP analysis code and a staff member, all
		/// on one PostingStatus object that is reused across calls.
		/// </summary>
		[Fact]
		public void PostingStatusOfJobAndStaff()
		{
			string d = Db.Unique("S");
			int staff = Db.Insert("INSERT INTO Staff (Code, Name) VALUES (@p0, @p1)", d, "Pat " + d);
			int status = Db.Insert("INSERT INTO JobStatus (Description, PostFlag) VALUES (@p0, 'No')", d);
			var j = JobTests.NewJob(JobTests.NewRef(), Db.Unique("J"));
			// The job gets a status, the staff member who set it, and the date it was set.
			j.StatusID = status; j.SetByID = staff; j.DateSet = new DateTime(2024, 5, 1);
			Assert.True(j.UpdateData(), j.ErrorMsg);
			var p = new PostingStatus { Connection = Db.Open() };
			// GetJobStatus returns the status's PostFlag. It also fills Description and
			// LastChangedByName on the object, from the status row and the SetByID staff row.
			Assert.Equal("No", p.GetJobStatus(j.ID).Trim());
			Assert.Equal(d, p.Description.Trim());
			Assert.Equal("Pat " + d, p.LastChangedByName.Trim());
			int cs = Db.Insert("INSERT INTO ClientStatus (Description, PostFlag) VALUES (@p0, 'Yes')", d);
			int cl = Db.Insert("INSERT INTO Client (Code, StatusID, SetByID) VALUES (@p0, @p1, @p2)", d, cs, staff);
			// For a client, the result is the PostFlag of its ClientStatus row.
			Assert.Equal("Yes", p.GetClientStatus(cl).Trim());
			// A WIP analysis row with StatusID 3 is expected to give false from GetWIPStatus.
			int wa = Db.Insert("INSERT INTO WIPAnalysis (Code, StatusID) VALUES (@p0, 3)", d);
			Assert.False(p.GetWIPStatus(wa));
			// a job with no status gives no flag, not the one looked up before
			Assert.Equal("", p.GetJobStatus(JobTests.NewJob(JobTests.NewRef(), Db.Unique("J")).ID));
			// a staff status never changed leaves the connection fit for the next lookup
			int never = Db.Insert("INSERT INTO StaffStatus (Description, PostFlag) VALUES (@p0, 'Yes')", d);
			int other = Db.Insert("INSERT INTO Staff (Code, Name, StatusID) VALUES (@p0, @p1, @p2)", d + "2", "Sam " + d, never);
			p.GetStaffStatus(other);
			// Repeating the first lookup after GetStaffStatus must again give the job's No flag.
			Assert.Equal("No", p.GetJobStatus(j.ID).Trim());
		}
	}

	/// <summary>
	/// Recurring job templates, plus the job default and mandatory settings read by both Job and
	/// RecurringJob.
	/// </summary>
	public class RecurringJobTests
	{
		/// <summary>
		/// Inserts an active monthly template and one put on hold for the same client. It then
		/// checks read and update, the grid, the generation and pending lists, locking, delete, and
		/// failure on a connection that cannot reach the server.
		/// </summary>
		[Fact]
		public void MaintainTemplatesAndGenerationData()
		{
			string code = Db.Unique("CL");
			int name = Db.Insert("INSERT INTO Name (Name) VALUES (@p0)", "Client " + code);
			int client = Db.Insert("INSERT INTO Client (Code, NameID) VALUES (@p0, @p1)", code, name);
			var rj = new RecurringJob { Connection = Db.Open(), ClientID = client, JobPrefix = "VAT", Name = "VAT return", Frequency = "Monthly", PutOnHold = "No", FirstJobDate = new DateTime(2025, 1, 31), UserID = 1 };
			Assert.True(rj.InsertData(), rj.ErrorMsg);
			var held = new RecurringJob { Connection = Db.Open(), ClientID = client, JobPrefix = "AUD", Name = "Audit", Frequency = "Yearly", PutOnHold = "Yes", UserID = 1 };
			Assert.True(held.InsertData(), held.ErrorMsg);
			var r = new RecurringJob { Connection = Db.Open(), ID = rj.ID };
			Assert.True(r.FetchData(), r.ErrorMsg);
			Assert.Equal("Monthly", r.Frequency.Trim());
			r.Name = "VAT"; r.UserID = 1;
			Assert.True(r.UpdateData(), r.ErrorMsg);
			// The grid for the client is expected to list both templates, the one on hold
			// included.
			Assert.Equal(2, new RecurringJob { Connection = Db.Open(), ClientID = client }.FetchGridData().Rows.Count);
			// FetchRecJobGenData filtered by this client is expected to give only the active
			// template, under its updated name; the held Audit template is not in it.
			DataTable gen = rj.FetchRecJobGenData(0, client, 0, 0, 0, 0);
			Assert.Single(gen.Rows);
			Assert.Equal("VAT", gen.Rows[0]["Name"].ToString().Trim());
			// Pending data spans clients, so the rows are narrowed by client code before counting.
			Assert.Single(rj.FetchPendingData().Select("ClientCode='" + code + "'"));

			Assert.True(rj.SetLock(), rj.ErrorMsg);
			// Another user is refused the lock on the same template.
			Assert.False(new RecurringJob { Connection = Db.Open(), ID = rj.ID, UserID = 2 }.SetLock());
			// A RecurringBill with the same ID number can still be locked while the template is
			// locked, so the two kinds of record do not share a lock. RecurringBill takes its user
			// from LastChangedBy.
			var bill = new RecurringBill { Connection = Db.Open(), ID = rj.ID, LastChangedBy = 2 };
			Assert.True(bill.SetLock(), bill.ErrorMsg);
			bill.ReleaseLock(); rj.ReleaseLock();
			// DeleteData takes the template ID first; zeros fill its other three arguments.
			Assert.True(rj.DeleteData(rj.ID, 0, 0, 0), rj.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM RecurringJob WHERE ID=@p0", rj.ID));
			// a server that does not answer gives false, after a committed transaction and on a new object
			rj.Connection = Db.Down();
			// The || chain stops at the first true, so the assertion holds only if every call that
			// runs returns false.
			Assert.False(rj.UpdateData() || rj.DeleteData(rj.ID, 0, 0, 0) || rj.InsertData());
			Assert.False(new RecurringJob { Connection = Db.Down() }.InsertData());
		}

		/// <summary>
		/// Default and mandatory job settings come from the JobMandatory table; Job and
		/// RecurringJob are expected to read the same values.
		/// </summary>
		[Fact]
		public void JobDefaultsAndMandatoryFlags()
		{
			// The UPDATE below changes nothing on an empty table, so a row is inserted first when
			// none exists.
			if (Db.Scalar("SELECT COUNT(*) FROM JobMandatory").ToString() == "0")
				Db.Scalar("INSERT INTO JobMandatory (PhoneMandatory) VALUES ('No')");
			Db.Scalar("UPDATE JobMandatory SET PhoneMandatory='Yes', Phone='01 555', FeesLimit=500");
			var j = new Job { Connection = Db.Open() };
			// FetchJobDefaultData reads the default phone and fees limit, and
			// FetchJobMandatoryData reads the Yes/No flags.
			Assert.True(j.FetchJobDefaultData(), j.ErrorMsg);
			Assert.Equal("01 555", j.Phone1.Trim());
			Assert.Equal(500, j.FeesLimit);
			Assert.True(j.FetchJobMandatoryData(), j.ErrorMsg);
			Assert.Equal("Yes", j.PhoneMandatory.Trim());
			var rj = new RecurringJob { Connection = Db.Open() };
			Assert.True(rj.FetchJobDefaultData(), rj.ErrorMsg);
			Assert.Equal(500, rj.FeesLimit);
			Assert.True(rj.FetchJobMandatoryData(), rj.ErrorMsg);
		}
	}

	/// <summary>
	/// Work schedule headers and their detail lines: budgets, actual time from WIP, plans built
	/// from last year's WIP, locking, and failure on a connection that cannot reach the server.
	/// </summary>
	public class WorkPlanTests
	{
		[Fact]
		public void PlanHeaderLinesBudgetsAndActuals()
		{
			int client = JobTests.NewRef();
			var job = JobTests.NewJob(client, Db.Unique("P"));
			int staff = AddressTests.NewStaff(Db.Unique("W"));
			// The header carries the fees and WIP budgets that the budget lookups below read back.
			var ws = new WorkSchedule { Connection = Db.Open(), ClientID = client, JobID = job.ID, Description = "Year end", BudgetedFees = 1500, BudgetedWIP = 900, StartDate = new DateTime(2025, 1, 1), FinishDate = new DateTime(2025, 12, 31), UserID = 1 };
			Assert.True(ws.InsertData(), ws.ErrorMsg);
			// GetFeesBudget takes a client ID and a job ID; with the other left at zero, the job
			// alone or the client alone finds the same 1500.
			Assert.Equal(1500, ws.GetFeesBudget(0, job.ID));
			Assert.Equal(1500, ws.GetFeesBudget(client, 0));
			// GetWIPBudget returns the 900 WIP budget by job.
			Assert.Equal(900, ws.GetWIPBudget(0, job.ID));
			ws.BudgetedFees = 2000;
			Assert.True(ws.UpdateData(), ws.ErrorMsg);
			var r = new WorkSchedule { Connection = Db.Open(), WorkScheduleID = ws.WorkScheduleID };
			Assert.True(r.FetchData(), r.ErrorMsg);
			Assert.Equal(2000, r.BudgetedFees);

			// One detail line for the staff member, planned at 10 units, with UseDate set to No.
			var line = new WorkScheduleDetail { Connection = Db.Open(), WorkScheduleID = ws.WorkScheduleID, StaffID = staff, TaskDesc = "Audit", PlanStartDate = new DateTime(2025, 2, 1), PlanFinishDate = new DateTime(2025, 2, 28), PlanUnit = 10, UseDate = "No", UserID = 1 };
			Assert.True(line.InsertData(), line.ErrorMsg);
			// Two time entries, of 3 and 4 units at 50 a unit, give net amounts of 150 and 200.
			foreach (var (d, u) in new[] { (new DateTime(2025, 2, 3), 3.0), (new DateTime(2025, 2, 10), 4.0) })
				Db.Scalar("INSERT INTO WIP (ClientID, JobID, StaffID, TranType, TranDate, Units, NetAmount, YearFlag) VALUES (@p0, @p1, @p2, 'Time', @p3, @p4, @p5, 'C')", client, job.ID, staff, d, u, u * 50);
			var calc = new WorkScheduleDetail { Connection = Db.Open(), WorkScheduleID = ws.WorkScheduleID };
			// CalculateActual totals the WIP time for the schedule's line: 3 + 4 gives 7 units and
			// 150 + 200 gives 350 of value, stored in ActTotUnits and ActWIPValue.
			Assert.True(calc.CalculateActual(), calc.ErrorMsg);
			Assert.Equal(7.0, Convert.ToDouble(Db.Scalar("SELECT ActTotUnits FROM WorkScheduleDtl WHERE ID=@p0", line.WorkScheduleDtlID)));
			Assert.Equal(350.0, Convert.ToDouble(Db.Scalar("SELECT ActWIPValue FROM WorkScheduleDtl WHERE ID=@p0", line.WorkScheduleDtlID)));
			Assert.Single(calc.FetchGridData().Rows);
			// A grade is set before planning from last year's data; in the part-way failure test
			// below, a staff member without a grade makes a line fail.
			Db.Scalar("UPDATE Staff SET GradeID=1 WHERE ID=@p0", staff);
			int prev = JobTests.NewJob(client, Db.Unique("Q")).ID;
			// Two passed last-year time rows for the same staff member: 12 units on the previous
			// job and 5 on the current one.
			Db.Scalar("INSERT INTO WIP (ClientID, JobID, StaffID, TranType, Units, GrossAmount, Passed, YearFlag) VALUES (@p0, @p1, @p2, 'Time', 12, 600, 'Yes', 'L'), (@p0, @p3, @p2, 'Time', 5, 250, 'Yes', 'L')", client, prev, staff, job.ID);
			var plan = new WorkScheduleDetail { Connection = Db.Open(), WorkScheduleID = ws.WorkScheduleID, JobID = job.ID, UserID = 1 };
			// Planning by staff from prev gives 12 units; only the row on the previous job is
			// counted, not the 5 on the current job.
			Assert.True(plan.CreatePlanFromLastYearData("Staff", 0, 0, client, prev, new DateTime(2026, 1, 1), 0, 0, 0), plan.ErrorMsg);
			Assert.Equal(12.0, Convert.ToDouble(Db.Scalar("SELECT PlanTotUnits FROM WorkScheduleDtl WHERE WorkScheduleID=@p0 AND StaffID=@p1", ws.WorkScheduleID, staff)));
			string taskJob = "SELECT T.JobID FROM Task T, WorkScheduleDtl D WHERE T.PlanID = D.ID AND D.WorkScheduleID = @p0";
			// The task made for the new line carries the schedule's job.
			Assert.Equal(job.ID, Db.Scalar(taskJob, ws.WorkScheduleID));
			// The same object saves a line of its own once each plan call has ended its transaction.
			Assert.True(plan.InsertData(), plan.ErrorMsg);
			// A plan for the client with no job, from the previous year's job alone.
			plan.CreateScheduleForClient("Staff", 0, 0, client, 0, new DateTime(2026, 1, 1), 0, 0, 0, prev);
			// The new header for the client is found by a JobID of 0.
			int sched = Convert.ToInt32(Db.Scalar("SELECT ID FROM WorkSchedule WHERE ClientID=@p0 AND JobID=0", client));
			Assert.Equal(12.0, Convert.ToDouble(Db.Scalar("SELECT PlanTotUnits FROM WorkScheduleDtl WHERE WorkScheduleID=@p0", sched)));
			// With no job, the task's JobID is 0.
			Assert.Equal(0, Db.Scalar(taskJob, sched));
			Assert.True(plan.InsertData(), plan.ErrorMsg);

			Assert.True(ws.SetLock(), ws.ErrorMsg);
			Assert.False(new WorkSchedule { Connection = Db.Open(), WorkScheduleID = ws.WorkScheduleID, UserID = 2 }.SetLock());
			ws.ReleaseLock();
			// The job is expected not to be deletable while its schedule, its detail lines and its
			// WIP rows still exist.
			Assert.False(job.IsJobDeletable(job.ID));
			// The detail line is removed before its header.
			Assert.True(line.DeleteData(), line.ErrorMsg);
			Assert.True(ws.DeleteData(), ws.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM WorkSchedule WHERE ID=@p0", ws.WorkScheduleID));
			// A server that cannot be reached, after a committed call or on a new object, gives false.
			ws.Connection = Db.Down();
			var none = new WorkSchedule { Connection = Db.Down() };
			// Each || chain runs until a call returns true, so the assertion passes only if every
			// call made returns false.
			Assert.False(ws.InsertData() || ws.UpdateData() || ws.DeleteData() || none.InsertData() || none.UpdateData() || none.DeleteData());
			line.Connection = Db.Down();
			Assert.False(line.InsertData() || line.UpdateData() || line.DeleteData());
		}

		/// <summary>
		/// A client schedule built from last year, in which one of two staff lines fails, must
		/// leave the old header as the highest ID for the client and job.
		/// </summary>
		[Fact]
		public void ScheduleForClientThatFailsPartWayKeepsTheOldPlan()
		{
			int client = JobTests.NewRef();
			var job = JobTests.NewJob(client, Db.Unique("P"));
			int prev = JobTests.NewJob(client, Db.Unique("Q")).ID;
			var old = new WorkSchedule { Connection = Db.Open(), ClientID = client, JobID = job.ID, Description = "Old plan", UserID = 1 };
			Assert.True(old.InsertData(), old.ErrorMsg);
			int graded = AddressTests.NewStaff(Db.Unique("W")), ungraded = AddressTests.NewStaff(Db.Unique("W"));
			Db.Scalar("UPDATE Staff SET GradeID=1 WHERE ID=@p0", graded);
			// The staff member with no grade makes one of the two new lines fail.
			Db.Scalar("INSERT INTO WIP (ClientID, JobID, StaffID, TranType, Units, GrossAmount, Passed, YearFlag) VALUES (@p0, @p1, @p2, 'Time', 12, 600, 'Yes', 'L'), (@p0, @p1, @p3, 'Time', 5, 250, 'Yes', 'L')", client, prev, graded, ungraded);
			// The call's result is not checked; only the table afterward is.
			new WorkScheduleDetail { Connection = Db.Open(), UserID = 1 }.CreateScheduleForClient("Staff", 0, 0, client, job.ID, new DateTime(2026, 1, 1), 0, 0, 0, prev);
			// MAX(ID) still being the old plan's ID shows that no new header was kept.
			Assert.Equal(old.WorkScheduleID, Convert.ToInt32(Db.Scalar("SELECT MAX(ID) FROM WorkSchedule WHERE ClientID=@p0 AND JobID=@p1", client, job.ID)));
		}

		[Fact]
		public void PlansFromLastYearReturnTheirConnectionsAndCountDays()
		{
			int client = JobTests.NewRef();
			var job = JobTests.NewJob(client, Db.Unique("P"));
			int prev = JobTests.NewJob(client, Db.Unique("Q")).ID;
			int a = AddressTests.NewStaff(Db.Unique("W")), b = AddressTests.NewStaff(Db.Unique("W"));
			// Staff a gets grade 1 and staff b grade 2, so a plan by grade makes two lines.
			Db.Scalar("UPDATE Staff SET GradeID = CASE WHEN ID=@p0 THEN 1 ELSE 2 END WHERE ID IN (@p0, @p1)", a, b);
			// 40 passed units for a and 5 for b, both on the previous job.
			Db.Scalar("INSERT INTO WIP (ClientID, JobID, StaffID, TranType, Units, GrossAmount, Passed, YearFlag) VALUES (@p0, @p1, @p2, 'Time', 40, 2000, 'Yes', 'L'), (@p0, @p1, @p3, 'Time', 5, 250, 'Yes', 'L')", client, prev, a, b);
			Rows.Settings();
			// WIPHours becomes 35 only where it is null, so an existing value stays.
			Db.Scalar("UPDATE Settings SET WIPHours = ISNULL(WIPHours, 35)");
			var ws = new WorkSchedule { Connection = Db.Open(), ClientID = client, JobID = job.ID, Description = "Grades", UserID = 1 };
			Assert.True(ws.InsertData(), ws.ErrorMsg);
			// A pool of three connections is enough for the plan, made again and again, as long as each one opened is closed.
			var plan = new WorkScheduleDetail { Connection = new System.Data.SqlClient.SqlConnection(Db.ConnectionString + ";Max Pool Size=3;Connect Timeout=2"), WorkScheduleID = ws.WorkScheduleID, JobID = job.ID, UserID = 1 };
			// Connect Timeout=2 in the string above bounds how long an open waits for a free
			// pooled connection, so a connection left open turns into a quick failed call instead
			// of a long wait.
			for (int i = 0; i < 3; i++)
				Assert.True(plan.CreatePlanFromLastYearData("Grade", 0, 0, client, prev, new DateTime(2026, 1, 1), 0, 0, 0), plan.ErrorMsg);
			// After three runs the schedule still has two lines, one per grade, so rerunning does
			// not stack new lines on the earlier ones.
			Assert.Equal(2, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM WorkScheduleDtl WHERE WorkScheduleID=@p0", ws.WorkScheduleID)));
			for (int i = 0; i < 3; i++)
				plan.CreateScheduleForClient("Grade", 0, 0, client, job.ID, new DateTime(2026, 1, 1), 0, 0, 0, prev);
			// The three client-schedule runs leave two lines on the schedule the object then
			// points to.
			Assert.Equal(2, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM WorkScheduleDtl WHERE WorkScheduleID=@p0", plan.WorkScheduleID)));
			// A staff member's own hours set the days, or the Settings hours when none are set: 40 units at 35 take two days, 5 at 2 take three.
			Db.Scalar("UPDATE Staff SET AccUnits = 2 WHERE ID=@p0", b);
			// A run by staff, whose lines give the finish dates checked below.
			Assert.True(plan.CreatePlanFromLastYearData("Staff", 0, 0, client, prev, new DateTime(2026, 1, 1), 0, 0, 0), plan.ErrorMsg);
			string finish = "SELECT PlanFinishDate FROM WorkScheduleDtl WHERE WorkScheduleID=@p0 AND StaffID=@p1";
			// The start day counts as day one: a's two days end the day after the start, and b's
			// three days end two days after it.
			Assert.Equal(new DateTime(2026, 1, 2), Db.Scalar(finish, plan.WorkScheduleID, a));
			Assert.Equal(new DateTime(2026, 1, 3), Db.Scalar(finish, plan.WorkScheduleID, b));
		}
	}

	/// <summary>
	/// Charge-out rates staged in a scratch table, and expenses entered in batches.
	/// </summary>
	public class RatesExpenseTests
	{
		/// <summary>
		/// Rates are staged in a copy of ChargeoutRates, edited there, then copied into the real
		/// table for the staff member.
		/// </summary>
		[Fact]
		public void ChargeRatesEditedInTempTableThenCommitted()
		{
			int staff = AddressTests.NewStaff(Db.Unique("R"));
			string tmp = "Temp_" + Db.Unique("CR");
			// SELECT INTO with a condition that is never true makes an empty table with the same
			// columns.
			Db.Scalar("SELECT * INTO " + tmp + " FROM ChargeoutRates WHERE 1=0");
			// The first rate has a closed date range, a charge rate of 80 and mileage of 0.4.
			var r = new ChargeoutRates { ConnStr = Db.ConnectionString, RefID = staff, RefType = "Staff", RateStartDate = new DateTime(2024, 1, 1), RateEndDate = new DateTime(2024, 12, 31), ChargeRate1 = 80, Mileage = 0.4 };
			Assert.True(r.InsertNewChargeoutRate(tmp));
			// The second rate starts a year later, has DateTime.MinValue as its end date and
			// mileage of 0.5; the lookups below treat it as covering later dates.
			r.RateStartDate = new DateTime(2025, 1, 1); r.RateEndDate = new DateTime(1, 1, 1); r.Mileage = 0.5;
			Assert.True(r.InsertNewChargeoutRate(tmp));
			DataTable t = r.FetchGridData(staff, "Staff", tmp);
			// Rows in the staging table are numbered 1 and 2 in insert order, which is why
			// UpdateChargeoutRate can name row 2.
			Assert.Equal(new[] { 1, 2 }, t.Rows.Cast<DataRow>().Select(x => Convert.ToInt32(x["ID"])));
			r.ChargeRate1 = 95;
			Assert.True(r.UpdateChargeoutRate(2, tmp));
			// Replaces the staff member's rows in ChargeoutRates with those in the staging table.
			Assert.True(r.DeleteNInsertChargeRatesFromTempTable(staff, tmp, "Staff"));
			Assert.True(r.DropTempTable(tmp));
			// Dropping the same table a second time fails, since it no longer exists.
			Assert.False(r.DropTempTable(tmp));

			var now = new ChargeoutRates { ConnStr = Db.ConnectionString };
			// For a date after the second rate's start, the current rate is the edited 95.
			Assert.True(now.GetCurrentRate(staff, "Staff", new DateTime(2026, 3, 1)));
			Assert.Equal(95, now.ChargeRate1);
			var exp = new Expense { Connection = Db.Open(), StaffID = staff };
			// Mileage follows the rate in force on the given date: 0.4 in the first range, 0.5 in
			// the second.
			Assert.Equal(0.4, exp.GetMileageRate(new DateTime(2024, 6, 30)));
			Assert.Equal(0.5, exp.GetMileageRate(new DateTime(2025, 6, 30)));
			int grade = Db.Insert("INSERT INTO StaffGrade (Description) VALUES ('Senior')");
			Db.Scalar("INSERT INTO ChargeoutRates (RefID, RefType, Mileage) VALUES (@p0, 'Grade', 0.7)", grade);
			// With UseGradeRate set to Yes, mileage is expected to come from the grade's rate row,
			// 0.7; this staff member has no rate rows of its own.
			var graded = new Expense { Connection = Db.Open(), StaffID = Db.Insert("INSERT INTO Staff (Code, Name, GradeID, UseGradeRate) VALUES (@p0, 'Graded', @p1, 'Yes')", Db.Unique("G"), grade) };
			Assert.Equal(0.7, graded.GetMileageRate(new DateTime(2025, 6, 30)));
			graded.StaffID = 0;
			// A StaffID of 0 gives a mileage rate of 0.
			Assert.Equal(0, graded.GetMileageRate(new DateTime(2025, 6, 30)));
			Assert.True(now.DeleteChargeoutRate(staff, "Staff"));
			// FetchGridData can read the real table when it is named in place of a staging table.
			Assert.Equal(0, now.FetchGridData(staff, "Staff", "ChargeoutRates").Rows.Count);
		}

		[Fact]
		public void ExpenseBatchEnterPassAndDelete()
		{
			int staff = AddressTests.NewStaff(Db.Unique("X"));
			var job = JobTests.NewJob(JobTests.NewRef(), Db.Unique("E"));
			// Each Expense from this factory has its own connections, the same staff member, batch
			// 1, year prefix 25, the same job, and amounts of 40.
			Func<Expense> make = () => new Expense { Connection = Db.Open(), BrowseConnection = Db.Open(), ConnStr = Db.ConnectionString, StaffID = staff, LogonUser = staff, BatchID = 1, YrPrefix = 25, TranType = "Expense", SubTranType = "", ExpenseType = "Direct", TranDate = new DateTime(2025, 3, 4), PostDate = new DateTime(2025, 3, 4), ClientID = job.ClientID, JobID = job.ID, Units = 1, Rate = 40, NetAmount = 40, GrossAmount = 40, Passed = "No" };
			var e = make();
			Assert.True(e.InsertData(), e.ErrorMsg);
			// A second expense in the same batch, left unpassed.
			Assert.True(make().InsertData());
			// A WIP analysis with SurchargeBefore 5 turns 40 into 42, which is 40 plus 5 percent.
			Assert.Equal(42.0, e.CalculateRateAmount(Db.Insert("INSERT INTO WIPAnalysis (Code, Description, SurchargeBefore) VALUES (@p0, 'Surcharged', 5)", Db.Unique("W")), 40));
			var down = make();
			down.Connection = Db.Down();
			Assert.False(down.InsertData());
			Assert.False(down.UpdateData());
			Assert.False(down.UpdatePass(e.ID, true));
			// Both expenses are in batch 1, so the highest batch is 1 and the grid shows the batch
			// as one row.
			Assert.Equal(1, e.GetMaxBatch(staff, 25, "Direct"));
			Assert.Equal(1, Convert.ToInt32(e.FetchGridData(staff, "Direct").Rows.Cast<DataRow>().Single()["BATCHID"]));
			// Before any pass, GetPassed reports No for the batch.
			Assert.Equal("No", e.GetPassed(staff, 1, 25, "Direct"));
			e.Passed = "Yes";
			// Passing e is expected to put its 40 into the job's WIPBalance; the unpassed expense
			// adds nothing.
			Assert.True(e.UpdatePass(e.ID, true), e.ErrorMsg);
			// After the pass, GetUnPassed is expected to return Yes for the batch, which now holds
			// one passed and one unpassed expense.
			Assert.Equal("Yes", e.GetUnPassed(staff, 1, 25, "Direct"));
			Assert.Equal(40.0, Convert.ToDouble(Db.Scalar("SELECT WIPBalance FROM Job WHERE ID=@p0", job.ID)));
			// The batch listing is expected to show both expenses, passed or not.
			Assert.True(e.FetchBatchData("dd/MM/yyyy", "C").Rows.Count == 2, e.ErrorMsg);
			e.Units = 2; e.NetAmount = 80; e.GrossAmount = 80;
			// Updating the passed expense to 2 units and 80 moves the job's WIPBalance from 40 to
			// 80.
			Assert.True(e.UpdateData(), e.ErrorMsg);
			Assert.Equal(80.0, Convert.ToDouble(Db.Scalar("SELECT WIPBalance FROM Job WHERE ID=@p0", job.ID)));
			Db.Scalar("INSERT INTO WIPAllocation (WIPID, Amount) VALUES (@p0, 30)", e.ID);
			// GetWIPAllocAmount returns the 30 allocated against the expense.
			Assert.Equal(30.0, e.GetWIPAllocAmount(e.ID));
			e.MarkupPercent = 10; e.MarkupAmount = 8; e.NetAmount = 88; e.GrossAmount = 88;
			// A markup of 8 on 80 gives a net amount of 88, written to the WIP row.
			Assert.True(e.UpdateMarkupData(), e.ErrorMsg);
			Assert.Equal(88.0, Convert.ToDouble(Db.Scalar("SELECT NetAmount FROM WIP WHERE ID=@p0", e.ID)));
			// The allocation row is removed again before the lock and batch-delete steps.
			Db.Scalar("DELETE FROM WIPAllocation WHERE WIPID=@p0", e.ID);

			Assert.True(e.SetLock(), e.ErrorMsg);
			// Expense locks are held under LogonUser; a different user is refused with a message
			// containing "this Expense".
			var other = make(); other.LogonUser = staff + 1;
			Assert.False(other.SetLock());
			Assert.Contains("this Expense", other.ErrorMsg);
			Assert.True(e.ReleaseLock());
			// Deleting batch 1 removes all of this staff member's WIP rows and takes the job's
			// WIPBalance back to 0.
			Assert.True(e.DeleteExpenseBatch(1, staff, 25, "Direct"), e.ErrorMsg);
			Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM WIP WHERE StaffID=@p0", staff)));
			Assert.Equal(0.0, Convert.ToDouble(Db.Scalar("SELECT WIPBalance FROM Job WHERE ID=@p0", job.ID)));
		}
	}

	/// <summary>
	/// Product licences, workflows with calendar export, and recurring bills with invoice
	/// generation.
	/// </summary>
	public class WorkProductTests
	{
		[Fact]
		public void LicenceRegisterAndBillingSchedule()
		{
			string code = Db.Unique("PL");
			int name = Db.Insert("INSERT INTO Name (Name) VALUES (@p0)", code);
			int client = Db.Insert("INSERT INTO Client (Code, NameID, ClientType) VALUES (@p0, @p1, @p0)", code, name);
			var job = JobTests.NewJob(client, Db.Unique("J"));
			var p = new Product { Connection = Db.Open(), ClientID = client, JobID = job.ID, NoUsers = 3, NoCompanies = 5, RenewalDate = new DateTime(2026, 1, 31), Frequency = "Monthly", FirstEntry = new DateTime(2025, 1, 31), TotalNet = 100, NoOfEntries = 12, PutOnHold = "No" };
			Assert.True(p.InsertData(), p.ErrorMsg);
			var r = new Product { Connection = Db.Open(), ClientID = client, JobID = job.ID };
			// FetchDataIndivitual finds the licence by client and job.
			Assert.True(r.FetchDataIndivitual(), r.ErrorMsg);
			Assert.Equal(3, r.NoUsers);
			// With Unlimited_Clients set to Yes, the grid shows Unlimited in place of the company
			// count.
			r.NoUsers = 4; r.Unlimited_Clients = "Yes";
			Assert.True(r.UpdateDataIndivitual(), r.ErrorMsg);
			// FetchGridData is filtered by client type; both clients here use this test's code as
			// their type, so only their licences appear.
			DataRow row = new Product { Connection = Db.Open() }.FetchGridData(code).Rows.Cast<DataRow>().Single();
			Assert.Equal(4, Convert.ToInt32(row["NoOfUsers"]));
			Assert.Equal("Unlimited", row["NoOfCompanies"].ToString());
			// GenDate is expected to equal the licence's FirstEntry.
			Assert.Equal(new DateTime(2025, 1, 31), row["GenDate"]);
			// Monthly dates that start at a month end stay on month ends: the next date is the end
			// of the following month, and from the end of that shorter month, the first entry's
			// day still gives the end of the month after.
			Assert.Equal(new DateTime(2025, 2, 28), p.GetNextPaymentDate("Monthly", new DateTime(2025, 1, 31), new DateTime(2025, 1, 31)));
			Assert.Equal(new DateTime(2025, 3, 31), p.GetNextPaymentDate("Monthly", new DateTime(2025, 2, 28), new DateTime(2025, 1, 31)));
			// Fortnightly is expected to give a date 15 days after the one passed in.
			Assert.Equal(new DateTime(2025, 3, 16), p.GetNextPaymentDate("Fortnightly", new DateTime(2025, 3, 1), new DateTime(2025, 3, 1)));
			// a licence with entries due but no first entry yet is listed too, with no next date
			int client2 = Db.Insert("INSERT INTO Client (Code, NameID, ClientType) VALUES (@p0, @p1, @p2)", Db.Unique("PL"), name, code);
			// This licence is saved with no FirstEntry and no renewal date.
			var q = new Product { Connection = Db.Open(), ClientID = client2, JobID = JobTests.NewJob(client2, Db.Unique("J")).ID, Frequency = "Monthly", TotalNet = 50, NoOfEntries = 12, PutOnHold = "No" };
			Assert.True(q.InsertData(), q.ErrorMsg);
			DataRow[] rows = new Product { Connection = Db.Open() }.FetchGridData(code).Rows.Cast<DataRow>().ToArray();
			Assert.Equal(2, rows.Length);
			// Its GenDate is null in the grid.
			Assert.Equal(DBNull.Value, rows.Single(x => Convert.ToInt32(x["ClientID"]) == client2)["GenDate"]);
			Assert.True(r.DeleteProduct(), r.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM ProductLicence WHERE ClientID=@p0", client));
			var none = new Product { Connection = Db.Down() };
			// Every call must fail on a connection that cannot reach the server; || stops at the
			// first true.
			Assert.False(none.InsertData() || none.UpdateData() || none.UpdateDataIndivitual() || none.DeleteProduct());
		}

		/// <summary>
		/// A workflow for a staff list is saved, edited, read back, exported for calendar sync, and
		/// deleted.
		/// </summary>
		[Fact]
		public void WorkflowMaintainAndCalendarSync()
		{
			int staff = AddressTests.NewStaff(Db.Unique("F"));
			var w = new Workflow { Connection = Db.Open(), ClientID = JobTests.NewRef(), Details = "Year end", StartDate = new DateTime(2025, 4, 1, 14, 20, 0), FinishDate = new DateTime(2025, 4, 3), StaffIDList = staff.ToString(), UserID = 1 };
			Assert.True(w.InsertData(), w.ErrorMsg);
			// InsertData sets WorkflowID on the object.
			Assert.True(w.WorkflowID > 0);
			w.Details = "Year end audit";
			Assert.True(w.UpdateData(), w.ErrorMsg);
			var r = new Workflow { Connection = Db.Open(), WorkflowID = w.WorkflowID };
			Assert.True(r.FetchData(), r.ErrorMsg);
			Assert.Equal("Year end audit", r.Details.Trim());
			Db.Scalar("INSERT INTO WorkflowTask (WorkflowID, StaffID) VALUES (@p0, @p1)", w.WorkflowID, staff);
			// The export is given working-day start and end hours and minutes, a from date, and
			// DateTime.MinValue as the to date.
			DataTable cal = r.FetchDataForOutlookSync(staff, "Workflow", 9, 30, 17, 0, new DateTime(2025, 3, 1), new DateTime(1, 1, 1));
			// The row's Start keeps the workflow's start day but takes the given 9:30 start time
			// in place of its own 14:20.
			Assert.Equal(new DateTime(2025, 4, 1, 9, 30, 0), cal.Rows.Cast<DataRow>().Single()["Start"]);
			// A from date after the workflow's dates gives no rows.
			Assert.Empty(r.FetchDataForOutlookSync(staff, "Workflow", 9, 0, 17, 0, new DateTime(2025, 5, 1), new DateTime(1, 1, 1)).Rows);
			Assert.True(r.DeleteData(), r.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM Workflow WHERE ID=@p0", w.WorkflowID));
		}

		/// <summary>
		/// A recurring bill template is saved with its WIP line inside one transaction, listed and
		/// read back. It is then used to generate a final invoice and a draft, locked, and used for
		/// a VAT lookup.
		/// </summary>
		[Fact]
		public void RecurringBillTemplateAndInvoice()
		{
			string doc = Db.Unique("RB");
			var job = JobTests.NewJob(Db.Insert("INSERT INTO Client (Code, NameID) VALUES (@p0, @p1)", doc, Db.Insert("INSERT INTO Name (Name) VALUES (@p0)", doc)), Db.Unique("B"));
			int tran = JobTests.NewRef();
			var rb = new RecurringBill { Connection = Db.Open(), TranID = tran, ClientID = job.ClientID, JobID = job.ID, DocNO = doc, RefNO = "R1", TranDate = new DateTime(2025, 1, 31), NetAmount = 100, GrossAmount = 100, Frequency = "Monthly", PutOnHold = "No", NoOfEntries = 12, FirstEntry = new DateTime(2025, 1, 31), HeaderNarration = "Fees", AmountBasis = "Fixed", UserID = 1, CreatedOn = DateTime.Today };
			// InsertData and InsertRecurringWIP run between BeginTransaction and EndTransaction on
			// the same object; ErrorMsg is expected to be empty afterward.
			rb.BeginTransaction();
			int master = rb.InsertData("Add");
			Assert.True(rb.InsertRecurringWIP(job.ID, 0, 0, 100), rb.ErrorMsg);
			rb.EndTransaction();
			Assert.Equal("", rb.ErrorMsg);
			// InsertData returns the master ID, which is also set on rb.ID.
			Assert.Equal(rb.ID, master);
			// The client's name row holds the document code itself, so ClientName is expected to
			// equal doc.
			Assert.Equal(doc, new RecurringBill { Connection = Db.Open() }.FetchGridData("Sales Invoice").Select("DOCNO = '" + doc + "'").Single()["ClientName"]);
			var r = new RecurringBill { Connection = Db.Open(), TranID = tran };
			// FetchGridData is called before FetchData here, and its result is not checked.
			r.FetchGridData();
			Assert.True(r.FetchData(), r.ErrorMsg);
			Assert.Equal(100, r.NetAmount);
			Assert.Equal("Monthly", r.Frequency.Trim());
			var gen = new RecurringBill { Connection = Db.Open(), TranID = tran, CurrencyFactor = 1 };
			// A Master Control journal row for the same prefix, with a long numeric suffix, exists
			// before generation; the generated invoice is still expected under suffix 0001.
			Db.Scalar("INSERT INTO Journal (DocNo, TranType, TranSubType) VALUES (@p0, 'Sales Invoice', 'Master Control')", doc + "9999999999");
			// With CurrencyFactor at 1, the converted net of the generated invoice is expected to
			// equal the template's 100.
			Assert.True(gen.GenerateRecurringInvoice(rb.ID, new DateTime(2025, 2, 28), 2, 4, 1), gen.ErrorMsg);
			Assert.Equal(100.0, Convert.ToDouble(Db.Scalar("SELECT ConvNetAmount FROM Journal WHERE DocNo=@p0 AND TranSubType='Master Control'", doc + "0001")));
			gen.DraftBilling = "Yes";
			// With DraftBilling set to Yes, the next generation is expected to write a Drafted
			// journal whose DocNo starts with DRAFT/.
			Assert.True(gen.GenerateRecurringInvoice(rb.ID, new DateTime(2025, 3, 31), 3, 4, 1), gen.ErrorMsg);
			Assert.Equal("", gen.ErrorMsg);
			Assert.StartsWith("DRAFT/", Db.Scalar("SELECT MAX(DocNo) FROM Journal WHERE ClientID=@p0 AND CurrentStatus='Drafted'", job.ClientID).ToString());
			Assert.True(rb.SetLock(), rb.ErrorMsg);
			// Another user, given by LastChangedBy 2, is refused the lock.
			Assert.False(new RecurringBill { Connection = Db.Open(), ID = rb.ID, LastChangedBy = 2 }.SetLock());
			rb.ReleaseLock();
			int vat = Db.Insert("INSERT INTO VATRate (Code, Rate) VALUES (@p0, 20)", doc);
			var v = new RecurringBill { Connection = Db.Open(), VATID = vat };
			// SetVATCodeRate fills the code and rate from the VATRate row named by VATID.
			v.SetVATCodeRate();
			Assert.Equal((vat, doc, 20.0), (v.VATID, v.VATCode, v.VATRate));
		}

		/// <summary>
		/// With AmountBasis set to WIP Minimum and 150 of unallocated WIP above the 100 net, the
		/// invoice's VAT is expected to be 30, which is 20 percent of 150, rather than the
		/// template's 20.
		/// </summary>
		[Fact]
		public void RecurringBillWipMinimumScalesTheVat()
		{
			string doc = Db.Unique("RM");
			var job = JobTests.NewJob(Db.Insert("INSERT INTO Client (Code, NameID) VALUES (@p0, @p1)", doc, Db.Insert("INSERT INTO Name (Name) VALUES (@p0)", doc)), Db.Unique("B"));
			// One journal WIP row of 150 with nothing allocated.
			Db.Insert("INSERT INTO WIP (ClientID, JobID, TranType, NetAmount, AllocAmount) VALUES (@p0, @p1, 'Journal', 150, 0)", job.ClientID, job.ID);
			int tran = JobTests.NewRef();
			var rb = new RecurringBill { Connection = Db.Open(), TranID = tran, ClientID = job.ClientID, JobID = job.ID, DocNO = doc, TranDate = new DateTime(2025, 1, 31), NetAmount = 100, VATAmount = 20, VATRate = 20, GrossAmount = 120, Frequency = "Monthly", PutOnHold = "No", NoOfEntries = 12, FirstEntry = new DateTime(2025, 1, 31), AmountBasis = "WIP Minimum", AutoAllocate = "No", UserID = 1, CreatedOn = DateTime.Today };
			rb.BeginTransaction();
			rb.InsertData("Add");
			Assert.True(rb.InsertRecurringWIP(job.ID, 0, 0, 100), rb.ErrorMsg);
			rb.EndTransaction();
			var gen = new RecurringBill { Connection = Db.Open(), TranID = tran, CurrencyFactor = 1 };
			Assert.True(gen.GenerateRecurringInvoice(rb.ID, new DateTime(2025, 2, 28), 2, 4, 1), gen.ErrorMsg);
			Assert.Equal(30.0, Convert.ToDouble(Db.Scalar("SELECT ConvVATAmount FROM Journal WHERE DocNo=@p0 AND TranSubType='Master Control'", doc + "0001")));
		}
	}
}

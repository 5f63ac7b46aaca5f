/*
 * Tests for the fees, WIP, journal, allocation, invoice-numbering and lock classes, run against
 * the database that Db opens. FeesRows inserts the rows each test needs, with fresh codes and
 * random reference numbers, so tests sharing tables don't read each other's figures. Each test
 * drives the class under test, often inside BeginTransaction and CommitTransaction or
 * EndTransaction. It then reads balances back through plain SQL on a new connection, so the
 * asserts see stored values rather than fields on the object. Every test class is in the "FeesWip"
 * collection, and the assembly turns off parallel runs.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using VelroZo;
using R = VelroZo.Tests.FeesRows;

namespace VelroZo.Tests
{
	// Rows the fees, WIP and journal tests make for themselves (each with its own codes).
	static class FeesRows
	{
		/// <summary>
		/// One shared generator; Random is not built for concurrent calls, so Ref serialises its
		/// use with a lock on the instance.
		/// </summary>
		static readonly Random Rnd = new Random();
		/// <summary>
		/// Gives a value in [100000000, 2000000000), used as journal IDs, TranIDs, period numbers
		/// and lock keys that need no row of their own.
		/// </summary>
		internal static int Ref() { lock (Rnd) return Rnd.Next(100000000, 2000000000); }
		/// <summary>
		/// Db.Scalar gives null both for a NULL and for no row, and ?? turns either into 0. So a
		/// SUM over no rows, or a deleted row, reads as 0.
		/// </summary>
		internal static double Num(string sql, params object[] a) { return Convert.ToDouble(Db.Scalar(sql, a) ?? 0); }
		internal static double Get(string tableColumn, int id) { string[] t = tableColumn.Split('.'); return Num("SELECT " + t[1] + " FROM " + t[0] + " WHERE ID=@p0", id); }
		/// <summary>
		/// Makes a Name row first because the Client row refers to it through NameID.
		/// </summary>
		internal static int Client()
		{
			int name = Db.Insert("INSERT INTO Name (Name) VALUES (@p0)", Db.Unique("Client "));
			// Both balances start at 0, so later asserts on Client.WIPBalance and FeesBalance read
			// the test's own postings as absolute figures.
			return Db.Insert("INSERT INTO Client (Code, NameID, WIPBalance, FeesBalance) VALUES (@p0, @p1, 0, 0)", Db.Unique("C"), name);
		}
		/// <summary>
		/// The job starts with zero WIP and fees balances, like the client, so job-level asserts
		/// are absolute too.
		/// </summary>
		internal static int Job(int client) { return Db.Insert("INSERT INTO Job (ClientID, Code, Name, WIPBalance, FeesBalance) VALUES (@p0, @p1, 'Job', 0, 0)", client, Db.Unique("J")); }
		/// <summary>
		/// Debit and Credit start at 0, so a posting's effect on the account equals the value read
		/// back.
		/// </summary>
		internal static int Nominal() { return Db.Insert("INSERT INTO NominalAnalysis (Code, Description, Debit, Credit) VALUES (@p0, 'Test', 0, 0)", Db.Unique("N")); }
		/// <summary>
		/// A WIP analysis code with zero Debit and Credit, for the same absolute reading of WIP
		/// postings.
		/// </summary>
		internal static int WipCode() { return Db.Insert("INSERT INTO WIPAnalysis (Code, Description, Debit, Credit) VALUES (@p0, 'Test', 0, 0)", Db.Unique("W")); }
		// A passed WIP row (Time, or a Bill row of journal jnl) of amount for client/job.
		internal static int Wip(int client, int job, string type, string sub, double amount, int drID = 0, int jnl = 0)
		{
			// @p4 fills both ParentClientID and ClientID, and @p7 fills NetAmount, GrossAmount and
			// Balance. AllocAmount, VAT and discount are 0 and WIPCrID is 0. So Wip(c, j, "Time",
			// "", 100, code) gives a row of Balance 100, nothing allocated, debiting code. DocNo
			// is "D" plus the journal ID.
			return Db.Insert("INSERT INTO WIP (JournalID, TranDate, TranType, TranSubType, ParentClientID, ClientID, JobID, StaffID, WIPDrID, WIPCrID, " +
				"NetAmount, GrossAmount, VATAmount, AllocAmount, AllocDisc, DiscAmount, Balance, Passed, YearFlag, CostCentreID, DocNo, RefNo, ProformaBill, SignedOff, ConversionRate) " +
				"VALUES (@p0, @p1, @p2, @p3, @p4, @p4, @p5, 0, @p6, 0, @p7, @p7, 0, 0, 0, 0, @p7, 'Yes', 'C', 0, @p8, '', 'No', 'Yes', 1)",
				jnl, DateTime.Today, type, sub, client, job, drID, amount, "D" + jnl);
		}
		// A Master Control journal line of a document (bill, receipt …) for client/job.
		internal static int Jnl(int client, int job, string type, double gross)
		{
			// TranID is random and the amount goes into both NetAmount and GrossAmount, while
			// Debit and Credit stay 0. The returned Journal ID is what allocations use as DocID or
			// AdjID. Receipts are passed a negative gross.
			return Db.Insert("INSERT INTO Journal (TranID, TranType, TranSubType, ClientID, JobID, DocNo, TranDate, PeriodNo, NominalID, Debit, Credit, NetAmount, VATAmount, GrossAmount, AllocAmount, DiscAmount, CostCentreID, YearFlag) " +
				"VALUES (@p0, @p1, 'Master Control', @p2, @p3, 'DOC', @p4, 0, 0, 0, 0, @p5, 0, @p5, 0, 0, 0, 'C')", Ref(), type, client, job, DateTime.Today, gross);
		}
		// The allocation grid with thisAlloc entered against the document journal jnl, as a user does.
		internal static DataTable Alloc(DataTable grid, int jnl, double thisAlloc)
		{
			// Matches JOURNALID as text, so the cell's column type does not matter. Single throws
			// unless the grid lists jnl exactly once. The grid is returned so calls can be nested,
			// as for two bills.
			grid.Rows.Cast<DataRow>().Single(r => r["JOURNALID"].ToString() == jnl.ToString())["THISALLOC"] = thisAlloc;
			return grid;
		}
		// A period around a far date no other test uses; returns that date.
		internal static DateTime Period(out int period)
		{
			// The period number is random, so the row does not share a PeriodNo with other tests'
			// periods.
			period = Ref();
			// Ref is positive, so the offset is 0 to 29999 days and the date falls between 2200
			// and about 2282. PeriodFromDate and PeriodToDate are both this day, so only this date
			// belongs to the period.
			DateTime d = new DateTime(2200, 1, 1).AddDays(Ref() % 30000);
			// Db.Scalar, not Db.Insert, because the caller needs the date, not an identity.
			Db.Scalar("INSERT INTO PeriodsDate (PeriodNo, PeriodDesc, PeriodFromDate, PeriodToDate) VALUES (@p0, 'Test', @p1, @p1)", period, d);
			return d;
		}
	}

	/// <summary>
	/// Shares the "FeesWip" collection with every class here, so their tests do not run alongside
	/// each other.
	/// </summary>
	[Collection("FeesWip")]
	public class WipDiscountTests
	{
		[Fact]
		public void AddLoadChangeInUseCheckDelete()
		{
			// The description is unique so the row read back can be told from earlier ones.
			var d = new WIPDiscount { Connection = Db.Open(), Description = Db.Unique("Disc "), Discount = 12.5, UserID = 1 };
			Assert.True(d.InsertData(), d.ErrorMsg);
			// The new row's ID is taken from GetMaxID. A fresh object and connection make
			// FetchData read stored values, not the inserting object's fields.
			var read = new WIPDiscount { Connection = Db.Open(), ID = d.GetMaxID() };
			read.FetchData();
			Assert.Equal(d.Description, read.Description);
			Assert.Equal(12.5, read.Discount);
			read.Discount = 7.5;
			Assert.True(read.UpdateData(), read.ErrorMsg);
			// Checked in the table itself, so the assert covers what UpdateData wrote, not the
			// object's property.
			Assert.Equal(7.5, R.Get("WIPDiscount.Discount", read.ID));

			// No job refers to the discount yet. Pointing a job's WIPDiscID at it turns the check
			// true and puts "Jobs" into ValidationMessage.
			Assert.False(read.IsTransactionExist());
			int job = R.Job(R.Client());
			Db.Scalar("UPDATE Job SET WIPDiscID=@p0 WHERE ID=@p1", read.ID, job);
			Assert.True(read.IsTransactionExist());
			Assert.Contains("Jobs", read.ValidationMessage);
			// The link is cleared first, so DeleteData runs on a discount no job uses; the next
			// assert checks the row is gone.
			Db.Scalar("UPDATE Job SET WIPDiscID=0 WHERE ID=@p0", job);
			Assert.True(read.DeleteData(), read.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM WIPDiscount WHERE ID=@p0", read.ID));
		}
	}

	[Collection("FeesWip")]
	public class WipAllocationDataTests
	{
		[Fact]
		public void Process1InsertsThenAddsAndReadsBack()
		{
			// One passed Time row of 100 and a random AdjID, which needs no matching row.
			int client = R.Client(), job = R.Job(client);
			int wip = R.Wip(client, job, "Time", "", 100), adj = R.Ref();
			var t = new DataTable();
			// Columns are added in the order Rows.Add fills them: five ints, two strings, four
			// dates, then the decimal Amount. Index 9 is CreatedOn.
			foreach (string c in "WIPID,AdjID,StaffID,CreatedBy,LastChangedBy".Split(',')) t.Columns.Add(c, typeof(int));
			foreach (string c in "WIPTranType,AdjTranType".Split(',')) t.Columns.Add(c, typeof(string));
			foreach (string c in "WIPTranDate,AdjTranDate,CreatedOn,LastChangedOn".Split(',')) t.Columns.Add(c, typeof(DateTime));
			t.Columns.Add("Amount", typeof(decimal));
			DateTime d = DateTime.Today;
			// One allocation of 25.5 of the Time row against a Bill adjustment.
			t.Rows.Add(wip, adj, 0, 1, 1, "Time", "Bill", d, d, d, d, 25.5m);
			var p = new WIPAllocationData { con = Db.Open(), dtblInput = t };
			// The same input is processed twice, once with the job and once with job 0.
			Assert.True(p.Process1(client, job));
			Assert.True(p.Process1(client, 0));
			// 51 is 25.5 twice, so the second call added to the one WIPAllocation row for this
			// WIPID and AdjID. A second row would leave the first at 25.5.
			Assert.Equal(51.0, R.Num("SELECT Amount FROM WIPAllocation WHERE WIPID=@p0 AND AdjID=@p1", wip, adj));
			// Another client holds no allocation; no input rows gives false.
			Assert.False(p.Process1(R.Client(), 0));
			t.Rows.Clear();
			// With no input rows Process1 returns false even for the client that holds the
			// allocation.
			Assert.False(p.Process1(client, job));
			// A row without a CreatedOn date fails, and ErrorMsg says why.
			t.Rows.Add(wip, R.Ref(), 0, 1, 1, "Time", "Bill", d, d, null, d, 1m);
			Assert.False(p.Process1(client, job));
			// Process1 returns false instead of throwing, and ErrorMsg holds the cast exception's
			// text.
			Assert.Contains("InvalidCast", p.ErrorMsg);
		}
	}

	[Collection("FeesWip")]
	public class InvoiceGenTests
	{
		[Fact]
		public void CostCentreSchemeIssuesNumbersAndKeepsCounter()
		{
			// "I" plus the first five characters of a unique code, so this run's invoice numbers
			// are its own.
			string pre = Db.Unique("I").Substring(0, 6);
			// SStandInvNo 5 is the start number and LSStandInvNo 0 the stored counter before any
			// number is issued.
			int cc = Db.Insert("INSERT INTO CostCentre (Code, Description, SInvPrefix, SStandInvNo, LSStandInvNo) VALUES (@p0, 'CC', @p1, 5, 0)", Db.Unique("CC"), pre);
			var g = new InvoiceGen { Connection = Db.Open(), AutoInvoice = true, InvoiceType = "CostCentre", CostCentreID = cc, PrefixDigit = "4" };
			Assert.True(g.GenerateInvoiceNumber(true, true), g.ErrorMsg);
			// PrefixDigit "4" pads the number to four digits: 5 becomes "0005" after the cost
			// centre's prefix.
			Assert.Equal(pre + "0005", g.InvoiceNumber);
			// The counter is stored as the next number, 6, after 5 is issued.
			Assert.Equal(6, R.Get("CostCentre.LSStandInvNo", cc));
			// A Sales Invoice master line numbered 41 with this prefix now exists, above the
			// counter of 6.
			Db.Scalar("INSERT INTO Journal (DocNo, TranType, TranSubType) VALUES (@p0, 'Sales Invoice', 'Master Control')", pre + "0041");
			Assert.True(g.GenerateInvoiceNumber(true, true), g.ErrorMsg);
			// The next number follows the journal's 41, not the counter: 42 is issued and 43
			// stored.
			Assert.Equal(pre + "0042", g.InvoiceNumber);
			Assert.Equal(43, R.Get("CostCentre.LSStandInvNo", cc));
		}

		[Fact]
		public void ChecksSchemesPartnerSequenceDraftNumberAndPrefixes()
		{
			var g = new InvoiceGen { Connection = Db.Open(), AutoInvoice = true, InvoiceType = "Partner", PrefixDigit = "3" };
			int client = R.Client();
			// A client with no PartnerID fails, and the exact message is checked.
			Assert.False(g.ValidateClient(client));
			Assert.Equal("No Partner has been define for this Client", g.ErrorMsg);
			string pre = Db.Unique("P").Substring(0, 6);
			// A staff row whose start number is 7 and stored counter is 0.
			int partner = Db.Insert("INSERT INTO Staff (Code, Name, SInvPrefix, SStandInvNo, LSStandInvNo) VALUES (@p0, 'Partner', @p1, 7, 0)", Db.Unique("S"), pre);
			Db.Scalar("UPDATE Client SET PartnerID=@p0 WHERE ID=@p1", partner, client);
			Assert.True(g.ValidateClient(client));
			// Partner numbering shares one sequence: the number comes from the start number and
			// the journal, and no last-used counter is written.
			g.ClientID = client;
			g.UseSameSequence = true;
			Assert.True(g.GenerateInvoiceNumber(true, true), g.ErrorMsg);
			// PrefixDigit "3" pads to three digits, so the start number 7 becomes "007".
			Assert.Equal(pre + "007", g.InvoiceNumber);
			Assert.Equal(0, R.Get("Staff.LSStandInvNo", partner));
			g.AutoInvoice = false;
			// With AutoInvoice off, GenerateInvoiceNumber returns false and says why.
			Assert.False(g.GenerateInvoiceNumber(true, true));
			Assert.Equal("System is not in AutoInvoice Mode", g.ErrorMsg);

			// Ticks / 10000000 is whole seconds. Modulo 900000000 keeps the result between
			// 1000000000 and 1899999999, so draft + 1 still fits an int. Runs made later insert
			// larger numbers.
			int draft = 1000000000 + (int)(DateTime.UtcNow.Ticks / 10000000 % 900000000);
			Db.Scalar("INSERT INTO Journal (DocNo, TranType, TranSubType) VALUES (@p0, 'Sales Invoice', 'Master Control')", "DRAFT/" + draft);
			Assert.True(g.GenerateDraftBillNumber(), g.ErrorMsg);
			// The draft number is the DRAFT/ entry just made plus one.
			Assert.Equal("DRAFT/" + (draft + 1), g.InvoiceNumber);

			// Saving the prefixes writes Settings (made when missing); the old values are put back.
			Db.Scalar("INSERT INTO Settings (PrefixDigit) SELECT '0' WHERE NOT EXISTS (SELECT 1 FROM Settings)");
			// Reads the Settings prefixes into a new object so the old value can be restored.
			var s = new InvoiceGen { Connection = Db.Open() };
			Assert.True(s.FetchData(), s.ErrorMsg);
			string old = s.PCrPrefix;
			s.PCrPrefix = pre;
			Assert.True(s.UpdateData(), s.ErrorMsg);
			// Another object reads the row, so the assert sees the stored value, not s's property.
			var s2 = new InvoiceGen { Connection = Db.Open() };
			Assert.True(s2.FetchData(), s2.ErrorMsg);
			Assert.Equal(pre, s2.PCrPrefix);
			// Settings is shared by all tests, so the old prefix is written back.
			s.PCrPrefix = old;
			Assert.True(s.UpdateData(), s.ErrorMsg);
		}
	}

	[Collection("FeesWip")]
	public class JournalMultipleTests
	{
		/// <summary>
		/// Posts one journal of two lines: dr is debited and cr credited the same amount, with the
		/// same type, document, date and period. The header fields are set again before each
		/// InsertData.
		/// </summary>
		static int Post(MultipleJournal j, int dr, int cr, double amount, int period)
		{
			foreach (var line in new[] { Tuple.Create(dr, amount, 0.0), Tuple.Create(cr, 0.0, amount) })
			{
				j.TranType = "Nominal Journal"; j.TranSubType = "Journal"; j.DocNo = "MJ"; j.TranDate = DateTime.Today; j.PeriodNo = period;
				j.HeaderNarration = "Test"; j.NominalID = line.Item1; j.Debit = line.Item2; j.Credit = line.Item3;
				Assert.True(j.InsertData(), j.ErrorMsg);
			}
			// Returns the TranID the object holds after the two inserts; the caller never sets it.
			return j.TranID;
		}

		[Fact]
		public void PostListLoadDelete()
		{
			int dr = R.Nominal(), cr = R.Nominal(), period = R.Ref();
			var j = new MultipleJournal { Connection = Db.Open() };
			// This journal runs in an explicit transaction, committed below.
			Assert.True(j.BeginTransaction(), j.ErrorMsg);
			int tran = Post(j, dr, cr, 80, period);
			j.CommitTransaction();
			// Posting moved the balances: dr debited 80 and cr credited 80.
			Assert.Equal(80, R.Get("NominalAnalysis.Debit", dr));
			Assert.Equal(80, R.Get("NominalAnalysis.Credit", cr));

			var second = new MultipleJournal { Connection = Db.Open() };
			// Posted without BeginTransaction, with dr and cr swapped, for 5.
			int tran2 = Post(second, cr, dr, 5, period);
			// The second journal gets a larger TranID than the first.
			Assert.True(tran2 > tran);

			var list = new MultipleJournal { Connection = Db.Open() };
			// FetchGridData(true, "") gives one summary row per TranID. Its Amount is the decimal
			// 80, the total of one side.
			DataRow sum = list.FetchGridData(true, "").Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["TranID"]) == tran);
			Assert.Equal(80m, sum["Amount"]);
			// The summary row of a journal carries one of its own lines' IDs.
			Assert.Equal(tran, Convert.ToInt32(Db.Scalar("SELECT TranID FROM Journal WHERE ID=@p0", sum["ID"])));
			// FetchData(tran) gives the journal's lines; FetchData() then loads a single line
			// chosen by ID.
			DataTable lines = list.FetchData(tran);
			Assert.Equal(2, lines.Rows.Count);
			list.ID = Convert.ToInt32(lines.Rows[0]["ID"]);
			Assert.True(list.FetchData(), list.ErrorMsg);
			// The loaded line may be either side, so the sum of Debit and Credit is checked.
			Assert.Equal(80, list.Debit + list.Credit);

			list.TranID = tran;
			// DeleteBatchData removes every line of the TranID and reverses balances. dr loses the
			// 80 debit but keeps the 5 credit of the second journal.
			Assert.True(list.DeleteBatchData(), list.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM Journal WHERE TranID=@p0 AND TranType='Nominal Journal'", tran));
			Assert.Equal(5, R.Get("NominalAnalysis.Credit", dr));
			// The lowest ID of the second journal is its first line, the 5 debit on cr.
			list.ID = Convert.ToInt32(Db.Scalar("SELECT MIN(ID) FROM Journal WHERE TranID=@p0 AND TranType='Nominal Journal'", tran2));
			Assert.True(list.DeleteOneData(), list.ErrorMsg);
			// cr had 5 debited by the second journal only. Deleting that one line brings its Debit
			// back to 0.
			Assert.Equal(0, R.Get("NominalAnalysis.Debit", cr));
		}

		[Fact]
		public void UnreachableServerGivesFalse()
		{
			// Nothing answers on this connection, so each method has to return false rather than
			// throw.
			var j = new MultipleJournal { Connection = Db.Down(), TranID = 1 };
			Assert.False(j.InsertData());
			Assert.False(j.DeleteBatchData());
			Assert.False(j.DeleteOneData());
			// the same after a journal of its own was committed
			var k = new MultipleJournal { Connection = Db.Open() };
			// Posted without an explicit transaction before the connection is swapped.
			Post(k, R.Nominal(), R.Nominal(), 10, R.Ref());
			k.Connection = Db.Down();
			Assert.False(k.InsertData());
			Assert.False(k.DeleteOneData());
		}
	}

	[Collection("FeesWip")]
	public class WipJournalTests
	{
		[Fact]
		public void PostChangeInTransactionListLoadDelete()
		{
			int client = R.Client(), job = R.Job(client), code = R.WipCode();
			// NetAmount 40 is posted to the client's WIPBalance and to the Debit of WIPDebitID.
			var w = new WIPJournal { Connection = Db.Open(), TranDate = DateTime.Today, PostDate = DateTime.Today, ClientID = client, JobID = job, WIPDebitID = code, NetAmount = 40, Narration = "wj", UserID = 1 };
			Assert.True(w.InsertData(), w.ErrorMsg);
			Assert.Equal(40, R.Get("Client.WIPBalance", client));
			Assert.Equal(40, R.Get("WIPAnalysis.Debit", code));

			// A change made inside the caller's transaction still finds the period of its date.
			int period;
			// The date's period is one made here, so only the right lookup gives that PeriodNo.
			w.TranDate = R.Period(out period);
			w.NetAmount = 60;
			// UpdateData and UpdateHeaderInfo both run inside the object's own transaction before
			// it is committed.
			Assert.True(w.BeginTransaction(), w.ErrorMsg);
			Assert.True(w.UpdateData(), w.ErrorMsg);
			Assert.True(w.UpdateHeaderInfo(), w.ErrorMsg);
			Assert.True(w.CommitTransaction(), w.ErrorMsg);
			Assert.Equal(period, R.Get("WIP.PeriodNo", w.ID));
			// 60, not 100, so the update took off the old 40 before posting 60.
			Assert.Equal(60, R.Get("Job.WIPBalance", job));
			Assert.Equal(60, R.Get("WIPAnalysis.Debit", code));

			var read = new WIPJournal { Connection = Db.Open(), ID = w.ID };
			Assert.True(read.FetchData(), read.ErrorMsg);
			Assert.Equal(60, read.NetAmount);
			// Lists the batch with a date format string; DebitAmount comes back as a double.
			DataTable grid = new WIPJournal { Connection = Db.Open(), BatchID = read.BatchID }.FetchGridData("yyyy-MM-dd", "");
			Assert.Equal(60.0, grid.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["ID"]) == w.ID)["DebitAmount"]);
			// A format other than the culture's still lists the line's date.
			grid = new WIPJournal { Connection = Db.Open(), BatchID = read.BatchID }.FetchGridData("yyyyMMdd", "");
			Assert.Equal(read.TranDate, grid.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["ID"]) == w.ID)["TranDate"]);

			// DeleteBatchData removes the line and takes its 60 back off the client and the WIP
			// code.
			Assert.True(read.DeleteBatchData(), read.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM WIP WHERE ID=@p0", w.ID));
			Assert.Equal(0, R.Get("Client.WIPBalance", client));
			Assert.Equal(0, R.Get("WIPAnalysis.Debit", code));
			// Loading a deleted ID returns false.
			Assert.False(new WIPJournal { Connection = Db.Open(), ID = w.ID }.FetchData());
		}
	}

	[Collection("FeesWip")]
	public class WriteOffTests
	{
		[Fact]
		public void PostWithAllocationsChangeLoadDelete()
		{
			int client = R.Client(), job = R.Job(client), code = R.WipCode(), woCode = R.WipCode();
			// A Time row of 100 debiting code, the code the write-off credits below.
			int time = R.Wip(client, job, "Time", "", 100, code);
			var w = new WriteOff { Connection = Db.Open(), TranDate = DateTime.Today, ClientID = client, JobID = job, WIPDebitID = woCode, TotalAllocatedAmt = 30, RefNo = "WO", UserID = 1 };
			// The write-off is three calls in one transaction: the header, the credit to the WIP
			// code, then the allocation against the Time row.
			Assert.True(w.BeginTransaction(), w.ErrorMsg);
			Assert.True(w.InsertData(), w.ErrorMsg);
			Assert.True(w.InsertAllocData(code, 30), w.ErrorMsg);
			Assert.True(w.InsertAllocReferenceData(time, "Time", DateTime.Today, 30), w.ErrorMsg);
			w.CommitTransaction();
			Assert.Equal(30, R.Get("WIP.AllocAmount", time));
			Assert.Equal(30, R.Num("SELECT Amount FROM WIPAllocation WHERE WIPID=@p0 AND AdjID=@p1", time, w.ID));
			// The client started at 0, so the write-off took 30 off its WIP balance.
			Assert.Equal(-30, R.Get("Client.WIPBalance", client));
			Assert.Equal(30, R.Get("WIPAnalysis.Credit", code));

			var read = new WriteOff { Connection = Db.Open(), ID = w.ID };
			Assert.True(read.FetchData(), read.ErrorMsg);
			Assert.Equal(30, read.TotalAllocatedAmt);
			// The ID is looked for among all listed write-offs, since other rows may be in the
			// list.
			Assert.Contains(new WriteOff { Connection = Db.Open() }.FetchGridData("").Rows.Cast<DataRow>(), r => Convert.ToInt32(r["ID"]) == w.ID);
			// One saved without a date is listed without one.
			var undated = new WriteOff { Connection = Db.Open(), ClientID = client, JobID = job, WIPDebitID = woCode, UserID = 1 };
			Assert.True(undated.InsertData(), undated.ErrorMsg);
			// The list is fetched before the undated row is deleted, so it still holds that row.
			DataTable list = new WriteOff { Connection = Db.Open() }.FetchGridData("");
			Assert.True(undated.DeleteData(), undated.ErrorMsg);
			Assert.Equal(DBNull.Value, list.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["ID"]) == undated.ID)["TranDate"]);
			DataTable alloc = read.FetchAllocData();
			// FetchAllocData keys its rows by the WIP row's ID and gives the allocated amount in
			// ALLOC.
			Assert.Equal(30.0, alloc.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["ID"]) == time)["ALLOC"]);

			// A change reverses the old allocations and takes the new total.
			read.TotalAllocatedAmt = 20;
			Assert.True(read.UpdateData(), read.ErrorMsg);
			// After UpdateData the Time row's allocation and the code's credit are 0, while the
			// client carries the new total of 20.
			Assert.Equal(0, R.Get("WIP.AllocAmount", time));
			Assert.Equal(-20, R.Get("Client.WIPBalance", client));
			Assert.Equal(0, R.Get("WIPAnalysis.Credit", code));

			Assert.True(read.DeleteData(), read.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM WIP WHERE ID=@p0", w.ID));
			// Deleting the write-off also takes its 20 back off the client.
			Assert.Equal(0, R.Get("Client.WIPBalance", client));
		}
	}

	[Collection("FeesWip")]
	public class WipStandaloneAllocTests
	{
		[Fact]
		public void AllocateToBillAndRebuildBalances()
		{
			int client = R.Client(), job = R.Job(client), code = R.WipCode(), billed = R.WipCode();
			int time = R.Wip(client, job, "Time", "", 100, code), jnl = R.Ref();
			// A Bills Raised row of 0 for journal jnl, the bill the Time row is allocated to.
			R.Wip(client, job, "Bill", "Bills Raised", 0, 0, jnl);
			var a = new StandaloneWIPAlloc { Connection = Db.Open() };
			// Single asserts exactly one row is listed: the Time row, with all 100 unallocated.
			DataRow row = a.FetchAllocableData(client, job, "", false, false).Rows.Cast<DataRow>().Single();
			Assert.Equal(100.0, row["UNALLOCAMOUNT"]);

			// ID is the bill's journal, and WIP Billed postings credit the billed code.
			a = new StandaloneWIPAlloc { Connection = Db.Open(), ID = jnl, WIPID = time, ClientID = client, JobID = job, AllocAmount = 20, TotalAmount = 20,
				WIPTranType = "Time", ADJTranType = "Bill", WIPTranDate = DateTime.Today, ADJTranDate = DateTime.Today, TranSubType = "WIP Billed", WIPBilledControl = billed, UserID = 1 };
			Assert.True(a.BeginTransaction(), a.ErrorMsg);
			// Runs twice, so the 20 allocation and the WIP Billed posting are each made twice.
			for (int i = 0; i < 2; i++)
			{
				Assert.True(a.InsertWIPAlloc(), a.ErrorMsg);
				Assert.True(a.UpdateWIPForWIPBilled(), a.ErrorMsg);
			}
			// A listing mid-transaction leaves the transaction open.
			Assert.NotNull(a.FetchAllocableData(client, job, "", false, false));
			// UpdateWIPBalance(false) sets the Time row's Balance to 100 - 40 = 60.
			Assert.True(a.UpdateWIPBalance(false), a.ErrorMsg);
			a.CommitTransaction();
			// The two inserts built up one WIPAllocation row of 40.
			Assert.Equal(40, R.Num("SELECT Amount FROM WIPAllocation WHERE WIPID=@p0 AND AdjID=@p1", time, jnl));
			Assert.Equal(60, R.Get("WIP.Balance", time));
			// One WIP Billed row for the bill holds the full 40, credited to the billed code.
			Assert.Equal(40, R.Num("SELECT NetAmount FROM WIP WHERE JournalID=@p0 AND TranSubType='WIP Billed' AND WIPCrID=@p1", jnl, billed));
			Assert.Equal(40, R.Get("WIPAnalysis.Credit", billed));
			Assert.DoesNotContain(a.FetchAllocableData(client, job, "", false, false).Rows.Cast<DataRow>(), r => (double)r["UNALLOCAMOUNT"] == 100);

			// Rebuild: clear then recount the client's WIP codes from its WIP rows.
			Db.Scalar("UPDATE WIPAnalysis SET Debit=999 WHERE ID=@p0", code);
			a.InitializeWIPAnalysisBalance(client);
			Assert.Equal(0, R.Get("WIPAnalysis.Debit", code));
			a.UpdateWIPAnalysisBalance(client);
			// Recounted from the Time row of 100 whose WIPDrID is code.
			Assert.Equal(100, R.Get("WIPAnalysis.Debit", code));
		}

		[Fact]
		public void AccruedRowsTakeAmountsAndEmptyOnesGo()
		{
			int client = R.Client(), job = R.Job(client), code = R.WipCode(), jnl = R.Ref();
			// An Accrued WIP row of -30 on journal jnl debiting code.
			int accrued = R.Wip(client, job, "Bill", "Accrued WIP", -30, code, jnl);
			// TotalAmount 30 is the same size as the row's -30.
			var a = new StandaloneWIPAlloc { Connection = Db.Open(), ID = jnl, ClientID = client, JobID = job, WIPDRID = code, TranSubType = "Accrued WIP", TotalAmount = 30 };
			Assert.True(a.BeginTransaction(), a.ErrorMsg);
			Assert.True(a.UpdateWIPForAccrued(), a.ErrorMsg);
			Assert.True(a.DeleteWIP("Accrued WIP"), a.ErrorMsg);
			a.CommitTransaction();
			// After UpdateWIPForAccrued and DeleteWIP the accrued row is gone.
			Assert.Null(Db.Scalar("SELECT ID FROM WIP WHERE ID=@p0", accrued));
		}

		[Fact]
		public void WipBilledRowWithoutABillsRaisedRowTakesTheBillDate()
		{
			int client = R.Client(), job = R.Job(client), jnl = R.Ref();
			// No Bills Raised row exists for jnl.
			var a = new StandaloneWIPAlloc { Connection = Db.Open(), ID = jnl, ClientID = client, JobID = job, TranSubType = "WIP Billed", TotalAmount = 25, ADJTranDate = DateTime.Today, UserID = 1 };
			Assert.True(a.BeginTransaction(), a.ErrorMsg);
			Assert.True(a.UpdateWIPForWIPBilled(), a.ErrorMsg);
			a.CommitTransaction();
			// The WIP Billed row is made anyway, dated ADJTranDate and holding TotalAmount.
			Assert.Equal(25, R.Num("SELECT NetAmount FROM WIP WHERE JournalID=@p0 AND TranSubType='WIP Billed' AND TranDate=@p1", jnl, DateTime.Today));
		}
	}

	[Collection("FeesWip")]
	public class FeesStandaloneAllocTests
	{
		[Fact]
		public void ListAllocateUnallocateClear()
		{
			int client = R.Client(), job = R.Job(client);
			// A bill journal of 120 and a receipt of -50, each with a WIP row of the same amount.
			int billJ = R.Jnl(client, job, "Sales Invoice", 120), rcptJ = R.Jnl(client, job, "Receipt", -50);
			int billW = R.Wip(client, job, "Bill", "Bills Raised", 120, 0, billJ), rcptW = R.Wip(client, job, "Receipt", "", -50, 0, rcptJ);
			// Adds a Control line for each document, copying its TranID and TranType.
			Db.Scalar("INSERT INTO Journal (TranID, TranType, TranSubType, CostCentreID) SELECT TranID, TranType, 'Control', 0 FROM Journal WHERE ID IN (@p0, @p1)", billJ, rcptJ);
			// Sums the absolute AllocAmount of both documents' Control lines.
			string controls = "SELECT SUM(ABS(AllocAmount)) FROM Journal WHERE TranSubType='Control' AND TranID IN (SELECT TranID FROM Journal WHERE ID IN (@p0, @p1))";
			var f = new FeesStandaloneAlloc { Connection = Db.Open(), ClientID = client, JobID = job, UserID = 1, EnhancedLinkedClientFunction = "No" };
			DataTable docs = f.FetchAllocableData(client, client, job, "", false);
			// The bill shows 120 unallocated and the receipt 50, a positive figure though stored
			// as -50.
			Assert.Equal(new[] { 120.0, 50.0 }, docs.Rows.Cast<DataRow>().Select(r => (double)r["UnAllocAmount"]));
			Assert.Equal(2, f.FetchLinkAllocableData(client, job, "", false).Rows.Count);

			// The arguments are the doc's WIP row, the adjustment's WIP row, the doc journal, its
			// type and date, then the same for the adjustment, and the amount.
			Assert.True(f.InsertAllocationData(billW, rcptW, billJ, "Bill", DateTime.Today, rcptJ, "Receipt", DateTime.Today, 50), f.ErrorMsg);
			Assert.Equal(50, R.Num("SELECT Amount FROM Allocation WHERE DocID=@p0 AND AdjID=@p1", billJ, rcptJ));
			Assert.Equal(50, R.Get("WIP.AllocAmount", billW));
			Assert.Equal(50, R.Get("Journal.AllocAmount", billJ));
			// 100 is 50 on each Control line.
			Assert.Equal(100, R.Num(controls, billJ, rcptJ));
			// Only the bill is left to allocate, with 120 - 50 = 70; the receipt is fully
			// allocated.
			Assert.Equal(70.0, f.FetchAllocableData(client, client, job, "", false).Rows.Cast<DataRow>().Single()["UnAllocAmount"]);
			Assert.Equal(2, f.ClearAllocatedData(client, client, job).Rows.Count);

			// The same arguments as the insert undo it: the row goes and every figure drops back
			// to 0.
			Assert.True(f.DeleteAllocationData(billW, rcptW, billJ, "Bill", DateTime.Today, rcptJ, "Receipt", DateTime.Today, 50), f.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM Allocation WHERE DocID=@p0 AND AdjID=@p1", billJ, rcptJ));
			Assert.Equal(0, R.Get("WIP.AllocAmount", billW));
			Assert.Equal(0, R.Num(controls, billJ, rcptJ));
			Assert.True(f.InsertAllocationData(billW, rcptW, billJ, "Bill", DateTime.Today, rcptJ, "Receipt", DateTime.Today, 20), f.ErrorMsg);
			// DeleteAllocData removes all of the client's allocations, including the 20 just made.
			Assert.True(f.DeleteAllocData(), f.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM Allocation WHERE ClientID=@p0", client));
			Assert.Equal(0, R.Get("Journal.AllocAmount", rcptJ));
		}

		[Fact]
		public void FailedCountQueryGivesFalseAndClosesTheConnection()
		{
			// The master database has no Allocation table, so the first query fails.
			var f = new FeesStandaloneAlloc { Connection = Db.Master() };
			// Returns false with the failing query's error instead of throwing.
			Assert.False(f.InsertAllocationData(1, 2, 1, "Bill", DateTime.Today, 2, "Receipt", DateTime.Today, 50));
			Assert.Contains("Allocation", f.ErrorMsg);
			Assert.False(f.DeleteAllocationData(1, 2, 1, "Bill", DateTime.Today, 2, "Receipt", DateTime.Today, 50));
			// Checked after both calls fail.
			Assert.Equal(ConnectionState.Closed, f.Connection.State);
		}

		[Fact]
		public void ClientLockIsSharedByFeesAllocationAndJournals()
		{
			int client = R.Client();
			var a = new FeesStandaloneAlloc { Connection = Db.Open(), ClientID = client, UserID = 1 };
			// User 1 holds the fees lock on the client.
			Assert.True(a.SetLock(), a.ErrorMsg);
			// The allocation lock is refused even to the holder of the fees lock on the same
			// client.
			Assert.False(a.SetAllocLock());
			var b = new FeesStandaloneAlloc { Connection = Db.Open(), ClientID = client, UserID = 2 };
			Assert.False(b.SetLock());
			Assert.EndsWith("this Fees Allocation", b.ErrorMsg);
			// A Fees Journal by another user with an unused random ID is refused because of the
			// client.
			var f = new FeesJournal { Connection = Db.Open(), UserID = 2, ID = R.Ref(), ClientID = client };
			Assert.False(f.SetLock());
			Assert.EndsWith("this Client", f.ErrorMsg);
			Assert.True(a.ReleaseLock(), a.ErrorMsg);
			// Once released, the journal can lock the client.
			Assert.True(f.SetLock(), f.ErrorMsg);
			Assert.True(f.ReleaseLock(), f.ErrorMsg);
			Assert.True(b.SetLock(), b.ErrorMsg);
			b.ReleaseLock();
		}

		/// <summary>
		/// A receipt of -50 is split over two bills; deleting one allocation must reverse only that
		/// one.
		/// </summary>
		[Fact]
		public void DeletingAReceiptsAllocationGivesItBackOnlyThatAmount()
		{
			int client = R.Client(), job = R.Job(client);
			int rcptJ = R.Jnl(client, job, "Receipt", -50), bill1 = R.Jnl(client, job, "Sales Invoice", 120), bill2 = R.Jnl(client, job, "Sales Invoice", 80);
			int rcptW = R.Wip(client, job, "Receipt", "", -50, 0, rcptJ), w1 = R.Wip(client, job, "Bill", "Bills Raised", 120, 0, bill1), w2 = R.Wip(client, job, "Bill", "Bills Raised", 80, 0, bill2);
			var f = new FeesStandaloneAlloc { Connection = Db.Open(), ClientID = client, JobID = job, UserID = 1 };
			Assert.True(f.InsertAllocationData(rcptW, w1, rcptJ, "Receipt", DateTime.Today, bill1, "Bill", DateTime.Today, 30), f.ErrorMsg);
			Assert.True(f.InsertAllocationData(rcptW, w2, rcptJ, "Receipt", DateTime.Today, bill2, "Bill", DateTime.Today, 20), f.ErrorMsg);
			// The receipt's AllocAmount carries the receipt's negative sign: 30 + 20 shows as -50.
			Assert.Equal(-50, R.Get("WIP.AllocAmount", rcptW));
			Assert.True(f.DeleteAllocationData(rcptW, w1, rcptJ, "Receipt", DateTime.Today, bill1, "Bill", DateTime.Today, 30), f.ErrorMsg);
			// Removing the 30 leaves -20 on the receipt's WIP and journal lines, and the other
			// bill keeps its 20.
			Assert.Equal(-20, R.Get("WIP.AllocAmount", rcptW));
			Assert.Equal(-20, R.Get("Journal.AllocAmount", rcptJ));
			Assert.Equal(0, R.Get("WIP.AllocAmount", w1));
			Assert.Equal(20, R.Get("WIP.AllocAmount", w2));
		}
	}

	[Collection("FeesWip")]
	public class FeesJournalTests
	{
		static FeesJournal Journal(int client, int job, string purpose, double net, double vat, out int tran)
		{
			// Opens a second connection, DelConnection, on the journal.
			var f = new FeesJournal { Connection = Db.Open(), DelConnection = Db.Open() };
			// InitializeData runs first, so the fields set after it are not reset.
			f.InitializeData();
			f.UserID = 1; f.TranID = tran = R.Ref(); f.ClientID = client; f.JobID = job; f.DocNo = Db.Unique("FJ"); f.RefNo = "R";
			// AssignFeesMode is called once Purpose is set.
			f.TranDate = DateTime.Today; f.PeriodNo = R.Ref(); f.Purpose = purpose; f.AssignFeesMode(); f.AddEditMode = "Add";
			// Three fresh accounts, so nominal asserts read only this journal's amounts.
			f.SalesControlID = R.Nominal(); f.AnalysisID = R.Nominal(); f.VATControlID = R.Nominal();
			f.NetAmount = net; f.VATAmount = vat; f.GrossAmount = net + vat; f.Narration = "Fees"; f.YearFlag = "C";
			f.ConversionRate = 1; f.ConvNetAmount = net; f.ConvVATAmount = vat;
			return f;
		}

		static void Post(FeesJournal f)
		{
			// The order used for a posting: journal lines, WIP row, nominal balances, then client
			// and job fees balances, all between BeginTransaction and EndTransaction.
			f.BeginTransaction();
			Assert.True(f.InsertJournal(false), f.ErrorMsg);
			Assert.True(f.InsertWIP(), f.ErrorMsg);
			Assert.True(f.UpdateNomAnalBalance(false), f.ErrorMsg);
			f.UpdateClientFeesBalance();
			f.UpdateJobFeesBalance();
			f.EndTransaction();
		}

		[Fact]
		public void PostAllocateLoadListDelete()
		{
			int client = R.Client(), job = R.Job(client), tran;
			int billJ = R.Jnl(client, job, "Sales Invoice", 150);
			int billW = R.Wip(client, job, "Bill", "Bills Raised", 150, 0, billJ);
			// A bad-debt write-off of 100 net plus 20 VAT, 120 gross.
			FeesJournal f = Journal(client, job, "Write-Off Bad Debts", 100, 20, out tran);
			// The document number is new, so it is not yet taken.
			Assert.False(f.IsBillDuplicate("Add", f.DocNo));
			// The full 120 is put against the one bill in the allocation grid.
			f.AllocationDataTable = R.Alloc(f.FetchAllocGridData(client, job, 0, false), billJ, 120);
			Post(f);

			// The posting wrote three lines under its TranID.
			Assert.Equal(3, R.Num("SELECT COUNT(*) FROM Journal WHERE TranID=@p0 AND TranType='Fees Journal'", tran));
			// The write-off credits its gross 120 on the master line and on the sales control
			// account, debits the analysis account the net 100, and takes 120 off the client.
			Assert.Equal(120, R.Get("Journal.Credit", f.ID));
			Assert.Equal(120, R.Get("NominalAnalysis.Credit", f.SalesControlID));
			Assert.Equal(100, R.Get("NominalAnalysis.Debit", f.AnalysisID));
			Assert.Equal(-120, R.Get("Client.FeesBalance", client));
			Assert.Equal(120, R.Num("SELECT GrossAmount FROM WIP WHERE JournalID=@p0 AND TranType='Fees Journal'", f.ID));
			// The bill is the DocID and the write-off the AdjID, so the bill's WIP and journal
			// lines now carry the 120.
			Assert.Equal(120, R.Num("SELECT Amount FROM Allocation WHERE DocID=@p0 AND AdjID=@p1", billJ, f.ID));
			Assert.Equal(120, R.Get("WIP.AllocAmount", billW));
			Assert.Equal(120, R.Get("Journal.AllocAmount", billJ));
			// The DocNo now exists, so the duplicate check turns true.
			Assert.True(f.IsBillDuplicate("Add", f.DocNo));
			Assert.True(f.IsFeesEditable());

			var read = new FeesJournal { Connection = Db.Open(), TranID = tran };
			// FetchData by TranID fills ID, NetAmount and Purpose.
			Assert.True(read.FetchData(), read.ErrorMsg);
			Assert.Equal(f.ID, read.ID);
			Assert.Equal(100, read.NetAmount);
			Assert.Equal("Write-Off Bad Debts", read.Purpose);
			Assert.Contains(read.FetchGridData("Fees Journal", "").Rows.Cast<DataRow>(), r => Convert.ToInt32(r["ID"]) == f.ID);

			// Delete: the allocations come off the bill, then DeleteData removes the rest.
			f.BeginTransaction();
			// Allocations are taken off the bill first; then nominal and fees balances are
			// reversed in the same transaction.
			f.UpdateAllocatedAmount("Delete");
			Assert.True(f.UpdateNomAnalBalance(true), f.ErrorMsg);
			f.ReverseClientFeesBalance();
			f.ReverseJobFeesBalance();
			f.EndTransaction();
			// DeleteData runs after EndTransaction and removes the lines, the Allocation row and
			// the WIP row.
			Assert.True(f.DeleteData(f.ID, tran, client, job, f.DocNo), f.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM Journal WHERE TranID=@p0 AND TranType='Fees Journal'", tran));
			Assert.Null(Db.Scalar("SELECT ID FROM Allocation WHERE AdjID=@p0", f.ID));
			Assert.Null(Db.Scalar("SELECT ID FROM WIP WHERE JournalID=@p0 AND TranType='Fees Journal'", f.ID));
			Assert.Equal(0, R.Get("WIP.AllocAmount", billW));
			Assert.Equal(0, R.Get("Journal.AllocAmount", billJ));
			Assert.Equal(0, R.Get("Client.FeesBalance", client));
			Assert.Equal(0, R.Get("NominalAnalysis.Credit", f.SalesControlID));
		}

		[Fact]
		public void DeleteGivesEachBillItsBalanceBack()
		{
			int client = R.Client(), job = R.Job(client), tran;
			int bill1 = R.Jnl(client, job, "Sales Invoice", 150), bill2 = R.Jnl(client, job, "Sales Invoice", 100);
			int w1 = R.Wip(client, job, "Bill", "Bills Raised", 150, 0, bill1), w2 = R.Wip(client, job, "Bill", "Bills Raised", 100, 0, bill2);
			FeesJournal f = Journal(client, job, "Write-Off Bad Debts", 100, 0, out tran);
			// 60 on the 150 bill and 40 on the 100 bill.
			f.AllocationDataTable = R.Alloc(R.Alloc(f.FetchAllocGridData(client, job, 0, false), bill1, 60), bill2, 40);
			Post(f);
			// 150 - 60 = 90.
			Assert.Equal(90, R.Get("WIP.Balance", w1));
			f.BeginTransaction();
			f.UpdateAllocatedAmount("Delete");
			f.EndTransaction();
			// Each bill gets back its own allocation, 60 and 40.
			Assert.Equal(150, R.Get("WIP.Balance", w1));
			Assert.Equal(100, R.Get("WIP.Balance", w2));
		}

		[Fact]
		public void AnAllocationLeftEmptyStopsThePostingAndWritesNothing()
		{
			int client = R.Client(), job = R.Job(client), tran;
			int bill1 = R.Jnl(client, job, "Sales Invoice", 150), bill2 = R.Jnl(client, job, "Sales Invoice", 100);
			int w1 = R.Wip(client, job, "Bill", "Bills Raised", 150, 0, bill1);
			R.Wip(client, job, "Bill", "Bills Raised", 100, 0, bill2);
			FeesJournal f = Journal(client, job, "Write-Off Bad Debts", 100, 0, out tran);
			f.AllocationDataTable = R.Alloc(f.FetchAllocGridData(client, job, 0, false), bill1, 60);
			// The second bill's allocation cell is emptied, as a user may leave it.
			f.AllocationDataTable.Rows.Cast<DataRow>().Single(r => r["JOURNALID"].ToString() == bill2.ToString())["THISALLOC"] = DBNull.Value;
			f.BeginTransaction();
			// InsertJournal returns false, and ErrorMsg names the DBNull.
			Assert.False(f.InsertJournal(false));
			Assert.Contains("DBNull", f.ErrorMsg);
			// Nothing was written for the TranID, and the 60 on the first bill was not applied
			// either.
			Assert.Equal(0, R.Num("SELECT COUNT(*) FROM Journal WHERE TranID=@p0", tran));
			Assert.Equal(0, R.Get("WIP.AllocAmount", w1));
		}

		[Fact]
		public void EditRewritesLinesAndCurrencyAdjustmentIsSeparate()
		{
			int client = R.Client(), job = R.Job(client), tran;
			// A Repayments journal of 50 net plus 10 VAT.
			FeesJournal f = Journal(client, job, "Repayments", 50, 10, out tran);
			Post(f);
			// 60 is the gross.
			Assert.Equal(60, R.Get("Job.FeesBalance", job));
			f.BeginTransaction();
			// The old amounts come off the nominal accounts and the client before the edit is
			// written.
			Assert.True(f.UpdateNomAnalBalance(true), f.ErrorMsg);
			f.ReverseClientFeesBalance();
			// In Edit mode InsertJournal writes the new amount: 80 net with VAT off.
			f.AddEditMode = "Edit"; f.NetAmount = 80; f.VATAmount = 0; f.HideVAT = true;
			Assert.True(f.InsertJournal(false), f.ErrorMsg);
			Assert.True(f.UpdateNomAnalBalance(false), f.ErrorMsg);
			f.UpdateClientFeesBalance();
			f.EndTransaction();
			// Still three lines, so the edit replaced the old lines rather than adding to them.
			Assert.Equal(3, R.Num("SELECT COUNT(*) FROM Journal WHERE TranID=@p0 AND TranType='Fees Journal'", tran));
			Assert.Equal(80, R.Get("Journal.Debit", f.ID));
			Assert.Equal(80, R.Get("Client.FeesBalance", client));
			// 80, not 60 + 80, because the old posting was reversed first.
			Assert.Equal(80, R.Get("NominalAnalysis.Debit", f.SalesControlID));

			FeesJournal c = Journal(client, job, "Gain", 5, 0, out tran);
			// FromPosting is set before AssignCurrencyAdjMode, which makes a Gain a Debit.
			c.FromPosting = "Currency Adjustment"; c.AssignCurrencyAdjMode();
			Post(c);
			Assert.Equal("Debit", c.FeesMode);
			Assert.Equal(5, R.Num("SELECT Debit FROM Journal WHERE ID=@p0 AND TranType='Currency Adjustment'", c.ID));
			// The same DocNo counts as a currency adjustment duplicate but not as a bill
			// duplicate.
			Assert.True(c.IsCurrAdjustDuplicate("Add", c.DocNo));
			Assert.False(c.IsBillDuplicate("Add", c.DocNo));
			Assert.Contains(c.FetchCurrencyAdjGridData("Currency Adjustment", "").Rows.Cast<DataRow>(), r => Convert.ToInt32(r["ID"]) == c.ID);
		}

		[Fact]
		public void RebuildsAllocationsAndFeeBalancesFromWorkTables()
		{
			int client = R.Client(), job = R.Job(client), tran;
			int billJ = R.Jnl(client, job, "Sales Invoice", 200);
			int billW = R.Wip(client, job, "Bill", "Bills Raised", 200, 0, billJ);
			// The bill's WIP row is given 70 allocated directly, with no Allocation row.
			Db.Scalar("UPDATE WIP SET AllocAmount=70 WHERE ID=@p0", billW);
			FeesJournal f = Journal(client, job, "Repayments", 100, 20, out tran);
			Post(f);
			// Both fees balances are zeroed so the rebuild must recount them.
			Db.Scalar("UPDATE Client SET FeesBalance=0 WHERE ID=@p0", client);
			Db.Scalar("UPDATE Job SET FeesBalance=0 WHERE ID=@p0", job);
			// The overloads taking a client rebuild from stored rows: the journal copies the WIP
			// row's 70.
			f.UpdateJournalAllocAmount(client);
			f.UpdateClientFeesBalance(client);
			f.UpdateClientJobFeesBalance(client);
			Assert.Equal(70, R.Get("Journal.AllocAmount", billJ));
			// 320 is the bill's 200 plus the Repayments journal's gross 120, for client and job
			// alike.
			Assert.Equal(320, R.Get("Client.FeesBalance", client));
			Assert.Equal(320, R.Get("Job.FeesBalance", job));
		}

		[Fact]
		public void RebuildAddsBothSidesOfADocumentsAllocations()
		{
			// A debit journal is settled 30 by a receipt (as DocID) and itself settles 20 of a bill (as AdjID).
			int client = R.Client(), job = R.Job(client), tran, receipt = R.Ref();
			int billJ = R.Jnl(client, job, "Sales Invoice", 150);
			int billW = R.Wip(client, job, "Bill", "Bills Raised", 150, 0, billJ);
			FeesJournal f = Journal(client, job, "Repayments", 100, 0, out tran);
			Post(f);
			// The WIP row that Post made for the journal.
			int fjW = Convert.ToInt32(Db.Scalar("SELECT ID FROM WIP WHERE JournalID=@p0 AND TranType='Fees Journal'", f.ID));
			string alloc = "INSERT INTO Allocation (DocID, DocTranType, AdjID, AdjTranType, Amount, Discount, ClientID, JobID) VALUES (@p0, @p1, @p2, @p3, @p4, 0, @p5, @p6)";
			Db.Scalar(alloc, f.ID, "Fees Journal", receipt, "Receipt", 30, client, job);
			Db.Scalar(alloc, billJ, "Bill", f.ID, "Fees Journal", 20, client, job);
			// The journal's WIP row gets both sides, 30 + 20 = 50; the bill's gets its 20.
			f.UpdateWIPAllocAmount(client);
			Assert.Equal(50, R.Get("WIP.AllocAmount", fjW));
			Assert.Equal(20, R.Get("WIP.AllocAmount", billW));

			// Cleared so the next call must rebuild the 50.
			Db.Scalar("UPDATE WIP SET AllocAmount=0 WHERE ID=@p0", fjW);
			f.BeginTransaction();
			// Inside a transaction RecalculateJournalAllocAmount restores the WIP row's 50 and
			// copies it to the journal line.
			f.RecalculateJournalAllocAmount(client, client, job);
			f.EndTransaction();
			Assert.Equal(50, R.Get("WIP.AllocAmount", fjW));
			Assert.Equal(50, R.Get("Journal.AllocAmount", f.ID));
		}

		[Fact]
		public void RebuildThatFailsPartWaySaysSoAndUndoesItsWork()
		{
			// Two allocations whose sum is too large for the work table make a statement fail.
			int client = R.Client(), job = R.Job(client), billJ = R.Jnl(client, job, "Sales Invoice", 150);
			int billW = R.Wip(client, job, "Bill", "Bills Raised", 150, 0, billJ);
			Db.Scalar("UPDATE WIP SET AllocAmount=70 WHERE ID=@p0", billW);
			// Each allocation is 60000000000000, so the two sum to 120000000000000.
			string alloc = "INSERT INTO Allocation (DocID, DocTranType, AdjID, AdjTranType, Amount, Discount, ClientID, JobID) VALUES (@p0, 'Bill', @p1, 'Receipt', 60000000000000, 0, @p2, @p3)";
			Db.Scalar(alloc, billJ, R.Ref(), client, job);
			Db.Scalar(alloc, billJ, R.Ref(), client, job);
			var f = new FeesJournal { Connection = Db.Open() };
			f.BeginTransaction();
			// Returns false and reports the overflow in ErrorMsg.
			Assert.False(f.RecalculateJournalAllocAmount(client, client, job));
			Assert.Contains("overflow", f.ErrorMsg);
			// The 70 set above is unchanged, so the rebuild's work was undone.
			Assert.Equal(70, R.Get("WIP.AllocAmount", billW));
		}

		[Fact]
		public void FailedBalanceQueriesLeaveTheirErrorInErrorMsg()
		{
			var f = new FeesJournal { Connection = Db.Master() };
			// Opened here before the balance methods are called.
			f.Connection.Open();
			// The balance methods give no result; their query's error is read from ErrorMsg.
			f.UpdateClientFeesBalance();
			Assert.Contains("Journal", f.ErrorMsg);
			// Cleared so the second assert sees only UpdateJobFeesBalance's error.
			f.ErrorMsg = "";
			f.UpdateJobFeesBalance();
			Assert.Contains("Journal", f.ErrorMsg);
			// IsBillAdjust returns false when its query fails.
			Assert.False(f.IsBillAdjust());
		}

		[Fact]
		public void ListShowsAStoredCreditOpeningBalanceAsACredit()
		{
			int client = R.Client(), job = R.Job(client), tran;
			// A credit opening balance of 100 without VAT.
			FeesJournal f = Journal(client, job, "OpBal(Cr)NoVAT", 100, 0, out tran);
			Post(f);
			DataRow row = f.FetchGridData("Fees Journal", "").Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["ID"]) == f.ID);
			Assert.Equal("Op. Bal (Cr.) without VAT", row["Purpose"]);
			// Posted as 100 but listed as -100, both net and gross.
			Assert.Equal(-100.0, row["NetAmount"]);
			Assert.Equal(-100.0, row["GrossAmount"]);
		}
	
		[Fact]
		public void SplitDefaultsAllocatedTotalsAndBillLock()
		{
			int client = R.Client(), job = R.Job(client), tran;
			FeesJournal f = Journal(client, job, "Repayments", 100, 20, out tran);
			// The client's NominalID is the default that GetDefaultAnalysis("Client") gives back.
			Db.Scalar("UPDATE Client SET NominalID=@p0 WHERE ID=@p1", f.AnalysisID, client);
			Assert.Equal(f.AnalysisID, f.GetDefaultAnalysis("Client"));
			f.BeginTransaction();
			// InsertJournal(true) is the split form; a split line and a cost-centre control line
			// follow.
			Assert.True(f.InsertJournal(true), f.ErrorMsg);
			Assert.True(f.InsertBillforSplit(100, 0, "", 0, 20, f.AnalysisID, "Share"), f.ErrorMsg);
			Assert.True(f.InsertControlForCostCentre(0, 100, 20, 0), f.ErrorMsg);
			f.EndTransaction();
			// The split makes four lines. The master line has no AnalysisID, and the control line
			// debits 100 + 20 = 120.
			Assert.Equal(4, R.Num("SELECT COUNT(*) FROM Journal WHERE TranID=@p0 AND TranType='Fees Journal'", tran));
			Assert.Equal(0, R.Get("Journal.AnalysisID", f.ID));
			Assert.Equal(120, R.Num("SELECT Debit FROM Journal WHERE TranID=@p0 AND TranSubType='Control'", tran));

			// Allocated totals go back onto the bill's master and control lines, once; the journal's
			// own DiscAmount stays out of the control line's figures.
			int billJ = R.Jnl(client, job, "Sales Invoice", 150);
			// A Control line for the bill, sharing its TranID.
			int ctl = Db.Insert("INSERT INTO Journal (TranID, TranType, TranSubType, CostCentreID, GrossAmount) SELECT TranID, 'Sales Invoice', 'Control', 0, 150 FROM Journal WHERE ID=@p0", billJ);
			// The bill's WIP row is given 30 allocated.
			Db.Scalar("UPDATE WIP SET AllocAmount=30 WHERE ID=@p0", R.Wip(client, job, "Bill", "Bills Raised", 150, 0, billJ));
			// Allocation row with the bill as DocID and this journal as AdjID, for 30.
			Db.Scalar("INSERT INTO Allocation (DocID, DocTranType, AdjID, AdjTranType, Amount, Discount, ClientID, JobID) VALUES (@p0, 'Bill', @p1, 'Fees Journal', 30, 0, @p2, @p3)", billJ, f.ID, client, job);
			// A discount on the journal itself.
			f.DiscAmount = 5;
			f.BeginTransaction();
			// UpdateAllocatedAmount("") puts the 30 on the bill's master and control lines.
			f.UpdateAllocatedAmount("");
			f.EndTransaction();
			Assert.Equal(30, R.Get("Journal.AllocAmount", billJ));
			Assert.Equal(30, R.Get("Journal.AllocAmount", ctl));
			f.BeginTransaction();
			// A second update leaves the control line at 30, not 60, and its DiscAmount at 0, not
			// 5.
			f.UpdateJournalAllocAmt();
			f.EndTransaction();
			Assert.Equal(30, R.Get("Journal.AllocAmount", ctl));
			Assert.Equal(0, R.Get("Journal.DiscAmount", ctl));

			// Same journal ID, another user.
			var other = new FeesJournal { Connection = Db.Open(), UserID = 2, ID = f.ID, ClientID = client };
			f.UserID = 1;
			Assert.True(f.SetLock(), f.ErrorMsg);
			Assert.False(other.SetLock());
			// The second user is refused with a message ending in "this Fees Journal".
			Assert.EndsWith("this Fees Journal", other.ErrorMsg);
			Assert.True(f.ReleaseLock(), f.ErrorMsg);
		}
	}

	[Collection("FeesWip")]
	public class JournalLockTests
	{
		[Fact]
		public void WipJournalWriteOffAndMultipleJournalLocksRefuseASecondUser()
		{
			// One random key serves as the batch, write-off and journal ID, and one client is
			// shared.
			int key = R.Ref(), client = R.Client();
			// The WIP journal lock is keyed by BatchID.
			var w1 = new WIPJournal { Connection = Db.Open(), UserID = 1, BatchID = key };
			var w2 = new WIPJournal { Connection = Db.Open(), UserID = 2, BatchID = key };
			Assert.True(w1.SetLock(), w1.ErrorMsg);
			Assert.False(w2.SetLock());
			Assert.EndsWith("this WIP Journal", w2.ErrorMsg);
			Assert.True(w1.ReleaseLock(), w1.ErrorMsg);

			// o1 locks both the write-off ID and its client.
			var o1 = new WriteOff { Connection = Db.Open(), UserID = 1, ID = key, ClientID = client };
			var o2 = new WriteOff { Connection = Db.Open(), UserID = 2, ID = key };
			// o3 names only the client, so it is refused for the client, not the write-off.
			var o3 = new WriteOff { Connection = Db.Open(), UserID = 2, ClientID = client };
			Assert.True(o1.SetLock(), o1.ErrorMsg);
			Assert.False(o2.SetLock());
			Assert.EndsWith("this WriteOff", o2.ErrorMsg);
			Assert.False(o3.SetLock());
			Assert.EndsWith("this Client", o3.ErrorMsg);
			Assert.True(o1.ReleaseLock(), o1.ErrorMsg);
			// After o1 releases, the client lock is free for o3.
			Assert.True(o3.SetLock(), o3.ErrorMsg);
			o3.ReleaseLock();

			// MultipleJournal takes the user from LastChangedBy and locks on TranID.
			var m1 = new MultipleJournal { Connection = Db.Open(), LastChangedBy = 1, TranID = key };
			var m2 = new MultipleJournal { Connection = Db.Open(), LastChangedBy = 2, TranID = key };
			Assert.True(m1.SetLock(), m1.ErrorMsg);
			Assert.False(m2.SetLock());
			Assert.EndsWith("this Multiple Entry Journal", m2.ErrorMsg);
			Assert.True(m1.ReleaseLock(), m1.ErrorMsg);
		}
	}
}

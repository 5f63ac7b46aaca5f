/*
 * Integration tests that run the ledger, budget, VAT, settings and connection classes against a
 * live SQL Server database and check the stored results. NsFx seeds rows, builds ready-made
 * objects and reads single values back. Most tests follow one path: seed rows, call the class
 * under test, then compare stored columns with totals worked out by hand. Keys from random ranges
 * keep one run's rows apart from another's. The Functions helpers are called inside InTran, so
 * they receive a command that already carries a transaction, and the Settings tests restore the
 * shared row through Keep.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using VelroZo;
using Xunit;

namespace VelroZo.Tests
{
	// Rows the nominal, budget, VAT and settings tests make.
	static class NsFx
	{
		/// <summary>
		/// One Random is shared by every test. R locks it because Random is not thread-safe and
		/// xUnit can run test classes in parallel.
		/// </summary>
		static readonly Random Rnd = new Random();
		/// <summary>
		/// The upper bound is exclusive, so R(100000000, int.MaxValue) never returns int.MaxValue.
		/// </summary>
		public static int R(int lo, int hi) { lock (Rnd) return Rnd.Next(lo, hi); }
		/// <summary>
		/// Each call hands back a new, unopened connection that the caller owns. The tests usually
		/// give it to an object's Connection property.
		/// </summary>
		public static SqlConnection C() => new SqlConnection(Db.ConnectionString);
		/// <summary>
		/// A null scalar reads as 0, so a lookup that finds no row compares equal to 0.
		/// </summary>
		public static double Num(string sql, params object[] a) => Convert.ToDouble(Db.Scalar(sql, a) ?? 0);
		/// <summary>
		/// The table and column are pasted into the SQL text and only the ID is a parameter. That
		/// lets col be an expression, such as "Credit + Debit" in the journal posting test.
		/// </summary>
		public static double Col(string table, string col, int id) => Num("SELECT " + col + " FROM " + table + " WHERE ID=@p0", id);
		/// <summary>
		/// Writes a Bill/Analysis journal line for one nominal and transaction, with YearFlag 'C'
		/// and period 1 unless a period is given. The posting test passes 9999 to get a line that
		/// it expects not to be posted.
		/// </summary>
		public static int Jnl(int nom, int tran, double dr, double cr, int period = 1) =>
			Db.Insert("INSERT INTO Journal(NominalID, TranID, TranType, TranSubType, Debit, Credit, PeriodNo, YearFlag) VALUES(@p0, @p1, 'Bill', 'Analysis', @p2, @p3, @p4, 'C')", nom, tran, dr, cr, period);
		public static void Wip(int c, int job, int period, double amt, string type, string date) =>
			Db.Insert("INSERT INTO WIP(ParentClientID, ClientID, JobID, PeriodNo, NetAmount, TranType, TranDate) VALUES(@p0, @p0, @p1, @p2, @p3, @p4, @p5)", c, job, period, amt, type, date);
		/// <summary>
		/// Convert.ToString turns a null scalar into an empty string, not null.
		/// </summary>
		public static string Str(string sql, params object[] a) => Convert.ToString(Db.Scalar(sql, a));
		/// <summary>
		/// Builds an unsaved Profit and Loss income detail code. Several lookups later expect the
		/// code, four spaces, then "Desc " plus the code, so the description format matters.
		/// </summary>
		public static NominalAnalCode Nac(string code, int head = 0, int level = 1) => new NominalAnalCode
		{
			Connection = C(), AccountCode = code, AccountDescription = "Desc " + code, FinalAccount = "Profit and Loss",
			AccountClass = "Income", AccountType = "Detail", HeadAccount = head, LevelID = level, UserID = 1,
		};
		/// <summary>
		/// Inserts and fails the test with the class's own ErrorMsg on refusal. Callers read n.ID
		/// afterwards, so the test relies on InsertData filling in the ID.
		/// </summary>
		public static NominalAnalCode Saved(int head = 0, int level = 1)
		{
			var n = Nac(Db.Unique("NA"), head, level);
			Assert.True(n.InsertData(), n.ErrorMsg);
			return n;
		}
		/// <summary>
		/// Seeds a name, a client and one job under the given partner with both balances at zero,
		/// so balance tests can compare against plain sums. The name text is what PopulateName is
		/// later expected to show.
		/// </summary>
		public static int Client(int partner, out int job)
		{
			string code = Db.Unique("C");
			int name = Db.Insert("INSERT INTO Name(Name) VALUES(@p0)", "Name " + code);
			int c = Db.Insert("INSERT INTO Client(Code, NameID, ClientType, StatusID, PartnerID, WIPBalance, FeesBalance) VALUES(@p0, @p1, 'Client', 0, @p2, 0, 0)", code, name, partner);
			job = Db.Insert("INSERT INTO Job(ClientID, Code, Name, StatusID, PartnerID, WIPBalance, FeesBalance) VALUES(@p0, @p1, 'Audit', 0, @p2, 0, 0)", c, Db.Unique("J"), partner);
			return c;
		}
		public static int Staff(string type = "Partner") => Db.Insert("INSERT INTO Staff(Code, Name, StaffType) VALUES(@p0, 'Pat', @p1)", Db.Unique("S"), type);
		public static int Vat(string code, double rate) => Db.Insert("INSERT INTO VATRate(Code, Rate, Description) VALUES(@p0, @p1, 'Std')", code, rate);
		/// <summary>
		/// Shapes an empty grid the way the budget screens expect. Each heading ending in "ID"
		/// becomes an int column and the rest become strings, followed by Balance and Amt1 to
		/// Amt26. For example, Grid("NominalID", "Code", "Description") gives 3 + 1 + 26 = 30
		/// columns.
		/// </summary>
		public static DataTable Grid(params string[] head)
		{
			var dt = new DataTable();
			foreach (string h in head) dt.Columns.Add(h, h.EndsWith("ID") ? typeof(int) : typeof(string));
			dt.Columns.Add("Balance", typeof(double));
			for (int i = 1; i <= 26; i++) dt.Columns.Add("Amt" + i, typeof(double));
			return dt;
		}
		// Runs Functions calls on a fresh command inside a transaction, as the posting classes do.
		public static void InTran(Action<SqlCommand> act, bool commit = true)
		{
			// The using block disposes the connection. If act throws before the commit, disposing
			// the connection rolls back the open transaction.
			using (var conn = Db.Open())
			{
				var cmd = conn.CreateCommand();
				// The transaction is attached before act runs, because a SqlCommand on a
				// connection with an open transaction must carry that transaction to execute.
				cmd.Transaction = conn.BeginTransaction();
				act(cmd);
				// Passing commit = false lets a test exercise counters, such as the Token counter,
				// and then leave them as they were.
				if (commit) cmd.Transaction.Commit(); else cmd.Transaction.Rollback();
			}
		}
	}

	/// <summary>
	/// Round trips, level renumbering, cost-centre splits and lookups for NominalAnalCode.
	/// </summary>
	public class NominalCodeTests
	{
		[Fact]
		public void MaintainsACodeInTheChart()
		{
			var n = NsFx.Nac(Db.Unique("NA"));
			n.BIC = "bic1";
			Assert.True(n.InsertData(), n.ErrorMsg);
			// This is a second object given only the ID, so FetchData must take every value from
			// the database rather than from the inserted instance.
			var f = new NominalAnalCode { Connection = NsFx.C(), ID = n.ID, UserID = 1 };
			f.FetchData();
			Assert.Equal(n.AccountCode, f.AccountCode);
			// The value "bic1" was written and "BIC1" is expected back, so the BIC is stored
			// upper-cased.
			Assert.Equal("BIC1", f.BIC);
			f.AccountDescription = "Renamed";
			Assert.True(f.UpdateData(), f.ErrorMsg);
			Assert.Equal("Renamed", NsFx.Str("SELECT Description FROM NominalAnalysis WHERE ID=@p0", n.ID));
			// A fresh code with no journal lines must report no transactions before DeleteData is
			// tried.
			Assert.False(f.IsTransactionExist(true), f.ValidationMessage);
			Assert.True(f.DeleteData(), f.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM NominalAnalysis WHERE ID=@p0", n.ID));
		}

		[Fact]
		public void RenumbersTheLevelsBelowAMovedCode()
		{
			// Builds two branches under one root: child to grand, and an unnamed sibling to
			// grand2. Moving the root from level 1 to 3 adds 2 to every descendant: 2 becomes 4
			// and 3 becomes 5 in both branches.
			var root = NsFx.Saved();
			var child = NsFx.Saved(root.ID, 2);
			var grand = NsFx.Saved(child.ID, 3);
			var grand2 = NsFx.Saved(NsFx.Saved(root.ID, 2).ID, 3);
			root.LevelID = 3;
			Assert.True(root.UpdateData(), root.ErrorMsg);
			Assert.Equal(4, NsFx.Col("NominalAnalysis", "LevelID", child.ID));
			Assert.Equal(5, NsFx.Col("NominalAnalysis", "LevelID", grand.ID));
			Assert.Equal(5, NsFx.Col("NominalAnalysis", "LevelID", grand2.ID));
		}

		[Fact]
		public void SplitsACodeOverCostCentres()
		{
			var n = NsFx.Saved();
			Assert.True(n.InsertNominalCostCentreSplit(1, 60), n.ErrorMsg);
			Assert.True(n.InsertNominalCostCentreSplit(2, 40), n.ErrorMsg);
			Assert.Equal(100, NsFx.Num("SELECT SUM(Percentage) FROM NominalCCBreakdown WHERE NominalID=@p0", n.ID));
			Assert.True(n.DeleteNominalCostCentreSplit(), n.ErrorMsg);
			Assert.Equal(0, NsFx.Num("SELECT COUNT(*) FROM NominalCCBreakdown WHERE NominalID=@p0", n.ID));
		}

		[Fact]
		public void LooksUpCodesIdsAndDescriptions()
		{
			var n = NsFx.Saved(0, 2);
			var q = new NominalAnalCode { Connection = NsFx.C() };
			// With false, GetID returns the row ID. With true, the test expects the level, which
			// is 2 for this code.
			Assert.Equal(n.ID, q.GetID(n.AccountCode, false));
			Assert.Equal(2, q.GetID(n.AccountCode, true));
			Assert.Equal(n.ID, q.GetNominalID(n.AccountCode));
			// With the flag set, the description is the code, four spaces, then the account
			// description.
			Assert.Equal(n.AccountCode + "    Desc " + n.AccountCode, q.GetDescription(n.ID, true));
			Assert.Equal(n.AccountCode, q.GetNominalCode(n.ID));
			// "Type" is expected to return the FinalAccount value and "Class" the AccountClass
			// value.
			Assert.Equal("Profit and Loss", q.GetPLorBalanceSheet(n.AccountCode, "Type"));
			Assert.Equal("Income", q.GetPLorBalanceSheet(n.AccountCode, "Class"));
			// An unknown code gives 0, and an unknown ID with the flag off gives a single space
			// rather than an empty string.
			Assert.Equal(0, q.GetNominalID(Db.Unique("NONE")));
			Assert.Equal(" ", q.GetDescription(-1, false));
		}

		[Fact]
		public void UnreachableServerGivesFalseWithTheError()
		{
			var n = NsFx.Nac(Db.Unique("NA"));
			n.Connection = Db.Down();
			// Because || short-circuits, the assertion passes only if all three calls ran and each
			// returned false.
			Assert.False(n.InsertData() || n.UpdateData() || n.DeleteData());
			Assert.False(string.IsNullOrEmpty(n.ErrorMsg));
		}
	}

	public class NominalCodeRuleTests
	{
		[Fact]
		public void RefusesDeleteWhileUsedAndDeleteDropsSplits()
		{
			// A code that is the head of another code counts as in use even with no journal lines,
			// while the leaf below it does not until a journal row names it.
			var head = NsFx.Saved();
			var n = NsFx.Saved(head.ID, 2);
			Assert.True(head.IsTransactionExist(false));
			Assert.False(n.IsTransactionExist(false));
			Db.Insert("INSERT INTO Journal(NominalID, Debit, Credit) VALUES(@p0, 1, 0)", n.ID);
			Assert.True(n.IsTransactionExist(true));
			Assert.StartsWith("Transactions already exist", n.ValidationMessage);
			// The code with a 100% split has no other rows depending on it, so DeleteData must
			// succeed and also remove its NominalCCBreakdown rows.
			var s = NsFx.Saved();
			Assert.True(s.InsertNominalCostCentreSplit(3, 100));
			Assert.True(s.DeleteData(), s.ErrorMsg);
			Assert.Equal(0, NsFx.Num("SELECT COUNT(*) FROM NominalCCBreakdown WHERE NominalID=@p0", s.ID));
		}
	}

	public class BudgetTests
	{
		[Fact]
		public void MaintainsABudgetHeader()
		{
			// The description is the key IsDuplicate checks, so each run makes a new one.
			string d = Db.Unique("Budget ");
			var b = new Budget { Connection = NsFx.C(), Description = d, BudgetType = "Fees", Period = "Monthly", Analysis = "Partner", BudgetBy = "Client", UserID = 1 };
			Assert.False(b.IsDuplicate(), b.ErrorMsg);
			Assert.True(b.InsertData(), b.ErrorMsg);
			Assert.True(b.IsDuplicate());
			int id = Convert.ToInt32(Db.Scalar("SELECT ID FROM BudgetHeader WHERE Description=@p0", d));
			// FetchGridData is expected to list every header. The test picks its own row by ID and
			// checks the stored BudgetType.
			Assert.Equal("Fees", b.FetchGridData().Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["ID"]) == id)["BudgetType"]);
			var e = new Budget { Connection = NsFx.C(), ID = id, Mode = "Edit", UserID = 1 };
			Assert.True(e.FetchData(), e.ErrorMsg);
			Assert.Equal(d, e.Description);
			Assert.False(e.IsDuplicate());
			e.Period = "Yearly";
			Assert.True(e.UpdateData(), e.ErrorMsg);
			Assert.Equal("Yearly", NsFx.Str("SELECT Period FROM BudgetHeader WHERE ID=@p0", id));
			// Both objects point at the connection from Down. Every fetch, insert, update and
			// delete through it must return false, again relying on || short-circuiting.
			var down = new Budget { Connection = Db.Down(), ID = id, Description = d, UserID = 1 };
			Assert.False(down.FetchData() || down.InsertData());
			e.Connection = Db.Down();
			Assert.False(e.UpdateData() || e.DeleteBudget());
			e.Connection = NsFx.C();
			Assert.False(e.IsTransactionExists());
			// Once a BudgetDetails row exists, IsTransactionExists turns true. DeleteBudget is
			// still expected to remove both the details and the header, so the two counts add up
			// to 0.
			Db.Insert("INSERT INTO BudgetDetails(BudgetID, Type) VALUES(@p0, 'Fees')", id);
			Assert.True(e.IsTransactionExists());
			Assert.True(e.DeleteBudget(), e.ErrorMsg);
			Assert.Equal(0, NsFx.Num("SELECT COUNT(*) FROM BudgetDetails WHERE BudgetID=@p0", id) + NsFx.Num("SELECT COUNT(*) FROM BudgetHeader WHERE ID=@p0", id));
		}

		/// <summary>
		/// Builds a partner-analysed, monthly fees budget for one practice year. The WIP seeded by
		/// the tests below is dated in the year before it.
		/// </summary>
		static BudgetDetails Details(int budget, int partner, string by) => new BudgetDetails
		{
			Connection = NsFx.C(), BudgetID = budget, BudgetBy = by, BudgetAnalysis = "Partner", AnalysisByID = partner, BudgetType = "Fees",
			BudgetPeriod = "Monthly", PracticeStartDate = new DateTime(2031, 1, 1), PracticeEndDate = new DateTime(2031, 12, 31), UserID = 1,
		};

		[Fact]
		public void BuildsTheGridFromLastYearThenFromSavedRows()
		{
			// Seeds bills of 100 in period 3 and 50 in period 4 on the main job, plus 40 in period
			// 3 on a second job of the same client. By client, the jobs merge into one row.
			int partner = NsFx.Staff(), c = NsFx.Client(partner, out int job);
			foreach (var (p, amt) in new[] { (3, 100.0), (4, 50.0) })
				NsFx.Wip(c, job, p, amt, "Bill", "2030-06-01");
			NsFx.Wip(c, Db.Insert("INSERT INTO Job(ClientID) VALUES(@p0)", c), 3, 40, "Bill", "2030-06-01");
			int budget = Db.Insert("INSERT INTO BudgetHeader(Description) VALUES(@p0)", Db.Unique("B"));
			var bd = Details(budget, partner, "Client");
			var dt = NsFx.Grid("ID", "Code", "Name", "JobID", "JobCode", "JobName");
			var yearly = Details(budget, partner, "Client");
			yearly.BudgetPeriod = "Yearly";
			yearly.FetchBudgetData(dt);
			// In the yearly view, only the total is checked: 100 + 50 + 40 = 190.
			Assert.Equal(190.0, dt.Rows.Cast<DataRow>().Single()["Balance"]);
			// The same grid is reused, and Single() still holds afterwards, so a later fetch must
			// replace the earlier rows rather than append to them.
			bd.FetchBudgetData(dt);
			DataRow row = dt.Rows.Cast<DataRow>().Single();
			// The monthly view puts 100 + 40 = 140 in Amt3 and 50 in Amt4, with Balance still 190.
			Assert.Equal(new[] { 190.0, 140, 50 }, new[] { row["Balance"], row["Amt3"], row["Amt4"] }.Select(Convert.ToDouble));
			// The edit keeps Balance consistent: 190 − 140 + 120 = 170.
			row["Amt3"] = 120.0; row["Balance"] = 170.0;
			Assert.True(bd.SaveBudgetData(dt), bd.ErrorMsg);
			Assert.Equal(120, NsFx.Num("SELECT Period3 FROM BudgetDetails WHERE BudgetID=@p0 AND RefID=@p1", budget, c));
			var again = Details(budget, partner, "Client");
			// Once details are saved, a new fetch is expected to show the saved figures (170, 120,
			// 50) rather than last year's WIP.
			again.FetchBudgetData(dt);
			row = dt.Rows.Cast<DataRow>().Single();
			Assert.Equal(new[] { 170.0, 120, 50 }, new[] { row["Balance"], row["Amt3"], row["Amt4"] }.Select(Convert.ToDouble));
		}

		[Fact]
		public void JobBudgetsMatchClientAndJobAndYearlySavesOnlyTheTotal()
		{
			int partner = NsFx.Staff(), c = NsFx.Client(partner, out int job);
			// A period 0 credit note of 80 and a period 2 receipt of 999 are seeded. The test
			// expects only the credit note, placed in Amt12 as a positive 80, with the receipt
			// left out.
			NsFx.Wip(c, job, 0, 80, "Sales Credit Note", "2030-02-01");
			NsFx.Wip(c, job, 2, 999, "Receipt", "2030-02-01");
			int budget = Db.Insert("INSERT INTO BudgetHeader(Description) VALUES(@p0)", Db.Unique("B"));
			var bd = Details(budget, partner, "Job");
			var dt = NsFx.Grid("ID", "Code", "Name", "JobID", "JobCode", "JobName");
			bd.FetchBudgetData(dt);
			DataRow row = dt.Rows.Cast<DataRow>().Single();
			Assert.Equal(job, row["JobID"]);
			Assert.Equal(80.0, row["Amt12"]);
			Assert.Equal(80.0, row["Balance"]);
			// A yearly save writes just the grid Balance into Total and leaves Period12 at 0, even
			// though Amt12 holds 80.
			bd.BudgetPeriod = "Yearly";
			Assert.True(bd.SaveBudgetData(dt), bd.ErrorMsg);
			Assert.Equal(new[] { 80.0, 0 }, new[] { "Total", "Period12" }.Select(f => NsFx.Num("SELECT " + f + " FROM BudgetDetails WHERE BudgetID=@p0 AND JobID=@p1", budget, job)));
		}

		[Fact]
		public void AllPartnersListsTheClientsAndJobsOfEveryPartner()
		{
			int c1 = NsFx.Client(NsFx.Staff(), out _), c2 = NsFx.Client(NsFx.Staff(), out _);
			int budget = Db.Insert("INSERT INTO BudgetHeader(Description) VALUES(@p0)", Db.Unique("B"));
			foreach (string by in new[] { "Client", "Job" })
			{
				// Partner ID 0 is expected to cover every partner: clients under two different
				// partners both appear, by client and by job, and ErrorMsg stays an empty string.
				var bd = Details(budget, 0, by);
				var dt = NsFx.Grid("ID", "Code", "Name", "JobID", "JobCode", "JobName");
				bd.FetchBudgetData(dt);
				Assert.Equal("", bd.ErrorMsg);
				Assert.Equal(2, dt.Rows.Cast<DataRow>().Count(r => (int)r["ID"] == c1 || (int)r["ID"] == c2));
			}
		}
	}

	public class NominalBudgetTests
	{
		/// <summary>
		/// Builds an entry for period 5 and comp year 1 by default, over the whole of the given
		/// year.
		/// </summary>
		static NominalBudget Nb(int nom, int cc, int year, int period = 5) => new NominalBudget
		{
			Connection = NsFx.C(), NominalID = nom, CostCentreID = cc, PeriodID = period, CompYearID = 1, UserID = 1,
			PracticeStartDate = new DateTime(year, 1, 1), PracticeEndDate = new DateTime(year, 12, 31),
		};
		static int Detail() => NsFx.Saved(NsFx.Saved().ID, 2).ID;

		[Fact]
		public void SavesAndFetchesOneBudgetEntry()
		{
			// A random cost centre and year keep this test's NominalBudget rows apart from those
			// of other runs.
			int nom = Detail(), cc = NsFx.R(100000, int.MaxValue), year = NsFx.R(2200, 2900);
			var nb = Nb(nom, cc, year);
			nb.Amount = 250;
			Assert.True(nb.SaveBudgetData(), nb.ErrorMsg);
			var f = Nb(nom, cc, year);
			Assert.True(f.FetchBudgetData(), f.ErrorMsg);
			Assert.Equal(250, f.Amount);
			// A fetch must match the nominal, the cost centre and the period. Cost centre 0 and
			// period 6 each miss the saved row and give the same message.
			var none = Nb(nom, 0, year, 6);
			Assert.False(none.FetchBudgetData());
			Assert.Equal("Budget Data not Found", none.ErrorMsg);
			var other = Nb(nom, cc, year, 6);
			Assert.False(other.FetchBudgetData());
			Assert.Equal("Budget Data not Found", other.ErrorMsg);
			var head = Nb(NsFx.Saved().ID, cc, year);
			Assert.False(head.SaveBudgetData());
			Assert.Equal("Nominal Analysis Code not Found", head.ErrorMsg);
		}

		[Fact]
		public void BuildsAndSavesTheBudgetGrid()
		{
			// Saves 40 for nom in period 5 and 70 for nom2 in period 6 under one cost centre. The
			// grid fetch with NominalID 0 then lists every code for that cost centre.
			int nom = Detail(), nom2 = Detail(), cc = NsFx.R(100000, int.MaxValue), year = NsFx.R(2200, 2900);
			var nb = Nb(nom, cc, year);
			nb.Amount = 40;
			Assert.True(nb.SaveBudgetData(), nb.ErrorMsg);
			var nb2 = Nb(nom2, cc, year, 6);
			nb2.Amount = 70;
			Assert.True(nb2.SaveBudgetData(), nb2.ErrorMsg);
			var dt = NsFx.Grid("NominalID", "Code", "Description");
			var g = Nb(0, cc, year);
			g.FetchBudgetData(dt);
			DataRow row = dt.Rows.Cast<DataRow>().Single(r => (int)r["NominalID"] == nom);
			Assert.Equal(40.0, row["Amt5"]);
			// Each Amt column's caption is expected to be its period number.
			Assert.Equal("5", dt.Columns["Amt5"].Caption);
			row["Amt5"] = 65.0;
			// Saving the grid after changing 40 to 65 must rewrite nom's period 5 while leaving
			// nom2's period 6 at 70.
			Assert.True(g.SaveBudgetData(dt), g.ErrorMsg);
			Assert.Equal(65, NsFx.Num("SELECT Amount FROM NominalBudget WHERE NominalID=@p0 AND CostCentreID=@p1 AND PeriodID=5", nom, cc));
			Assert.Equal(70, NsFx.Num("SELECT Amount FROM NominalBudget WHERE NominalID=@p0 AND CostCentreID=@p1 AND PeriodID=6", nom2, cc));
		}

		[Fact]
		public void SavesComparativesAndRecomputesTheComparativeTotal()
		{
			int nom = Detail(), cc = NsFx.R(100000, int.MaxValue), year = NsFx.R(2200, 2900);
			var one = Nb(nom, cc, year);
			one.Amount = 30;
			Assert.True(one.SaveComparativeData(), one.ErrorMsg);
			var f = Nb(nom, cc, year);
			Assert.True(f.FetchComparativeData(), f.ErrorMsg);
			Assert.Equal(30, f.Amount);
			var none = Nb(nom, cc, year, 6);
			Assert.False(none.FetchComparativeData());
			Assert.Equal("Comparative Data not Found", none.ErrorMsg);
			var dt = NsFx.Grid("NominalID", "Code", "Description");
			var g = Nb(0, cc, year);
			g.FetchComparativeData(dt);
			// With YearToDate on, the grid's Balance of 500 is saved as the code's Comparative
			// total.
			dt.Rows.Cast<DataRow>().Single(r => (int)r["NominalID"] == nom)["Balance"] = 500.0;
			g.YearToDate = true;
			g.SaveComparativeData(dt);
			Assert.Equal("", g.ErrorMsg);
			Assert.Equal(500, NsFx.Col("NominalAnalysis", "Comparative", nom));
			Nb(0, cc, year).FetchComparativeData(dt);
			Assert.Equal(500.0, dt.Rows.Cast<DataRow>().Single(r => (int)r["NominalID"] == nom)["Balance"]);
			// Saving the single 30 entry again recomputes Comparative as 500 + 30 = 530, and the
			// refetched grid shows 30 in Amt5.
			Assert.True(one.SaveComparativeData(), one.ErrorMsg);
			Assert.Equal(530, NsFx.Col("NominalAnalysis", "Comparative", nom));
			Nb(0, cc, year).FetchComparativeData(dt);
			Assert.Equal(30.0, dt.Rows.Cast<DataRow>().Single(r => (int)r["NominalID"] == nom)["Amt5"]);
		}

		[Fact]
		public void UnreachableServerGivesFalseWithTheError()
		{
			var nb = Nb(1, 1, 2200);
			nb.Connection = Db.Down();
			nb.CompYearID = 2;
			var dt = NsFx.Grid("NominalID", "Code", "Description");
			Assert.False(nb.FetchBudgetData() || nb.FetchComparativeData() || nb.SaveBudgetData() || nb.SaveBudgetData(dt));
			nb.ErrorMsg = "";
			nb.SaveComparativeData(dt);
			Assert.False(string.IsNullOrEmpty(nb.ErrorMsg));
		}
	}

	public class VatTests
	{
		[Fact]
		public void MaintainsAVatCodeAndCopiesChangesToUsers()
		{
			string code = Db.Unique("V"), code2 = Db.Unique("W");
			var v = new VATRates { Connection = NsFx.C(), Code = code, Rate = 20, Description = " Standard ", UserID = 1 };
			Assert.True(v.InsertData(), v.ErrorMsg);
			v.ID = Convert.ToInt32(Db.Scalar("SELECT ID FROM VATRate WHERE Code=@p0", code));
			Assert.True(v.GetMaxID() >= v.ID);
			// A client, a supplier and a default job all point at this VAT ID, so UpdateData can
			// be seen copying the change. The client and default job get the new code, and the
			// supplier gets the new rate: code2 + " 23".
			int c = Db.Insert("INSERT INTO Client(Code, VATID) VALUES(@p0, @p1)", Db.Unique("C"), v.ID);
			int s = Db.Insert("INSERT INTO Supplier(Code, VATID) VALUES(@p0, @p1)", Db.Unique("S"), v.ID);
			Db.Scalar("INSERT INTO DefaultJob(VATID) VALUES(@p0)", v.ID);
			v.Code = code2; v.Rate = 23;
			Assert.True(v.UpdateData(), v.ErrorMsg);
			Assert.Equal(code2 + " 23", NsFx.Str("SELECT VATCode FROM Client WHERE ID=@p0", c) + " " + NsFx.Col("Supplier", "VATRate", s));
			Assert.Equal(code2, NsFx.Str("SELECT VATCode FROM DefaultJob WHERE VATID=@p0", v.ID));
			var f = new VATRates { Connection = NsFx.C(), ID = v.ID };
			f.FetchData("Edit");
			Assert.Equal((code2, 23.0, "Standard"), (f.Code, f.Rate, f.Description));
			Assert.True(v.DeleteData(), v.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM VATRate WHERE ID=@p0", v.ID));
			// No code or ID is set, and the connection comes from Down, so all three writes must
			// return false.
			var none = new VATRates { Connection = Db.Down() };
			Assert.False(none.InsertData() || none.UpdateData() || none.DeleteData());
		}

		[Fact]
		public void ReportsWhereAVatCodeIsUsed()
		{
			string code = Db.Unique("V");
			var v = new VATRates { Connection = NsFx.C(), Code = code, ID = NsFx.Vat(code, 5) };
			// An unused code reports nothing. A WIP row with its code makes it used, and a nominal
			// code defaulting to it changes the message to mention the Nominal Ledger.
			Assert.False(v.IsTransactionExist(), v.ErrorMsg);
			Db.Insert("INSERT INTO WIP(VATCode, NetAmount) VALUES(@p0, 1)", code);
			Assert.True(v.IsTransactionExist());
			Assert.StartsWith("Transactions already exist", v.ValidationMessage);
			Db.Insert("INSERT INTO NominalAnalysis(Code, DefVATId) VALUES(@p0, @p1)", Db.Unique("N"), v.ID);
			Assert.True(v.IsTransactionExist());
			Assert.Contains("Nominal Ledger", v.ValidationMessage);
		}
	}

	/// <summary>
	/// Balance, counter and period helpers in Functions, each called on a command inside InTran.
	/// </summary>
	public class FunctionsTests
	{
		[Fact]
		public void KeepsTheRunningBalances()
		{
			int c = NsFx.Client(0, out int job);
			// The WIP row has net 100 and gross 120. The client balance is expected to take the
			// net amount (100). The job call, with its extra true, is expected to take the gross
			// amount (120).
			int wip = Db.Insert("INSERT INTO WIP(ClientID, JobID, NetAmount, GrossAmount) VALUES(@p0, @p1, 100, 120)", c, job);
			int nom = NsFx.Saved().ID, tran = NsFx.R(100000000, int.MaxValue);
			int jnl = NsFx.Jnl(nom, tran, 70, 0);
			NsFx.InTran(cmd =>
			{
				Functions.UpdateClientWIPBalance(cmd, wip, false);
				Functions.UpdateJobWIPBalance(cmd, wip, false, true);
				// Fees moves are added as given, so +30 and −30 land directly on balances that
				// start at zero.
				Functions.UpdateClientFeesBalance(cmd, c, 30);
				Functions.UpdateJobFeesBalance(cmd, job, -30);
				Functions.UpdateNomAnalBalance(cmd, jnl, false);
			});
			Assert.Equal(new[] { 100.0, 30, 120, -30, 70 }, new[] {
				NsFx.Col("Client", "WIPBalance", c), NsFx.Col("Client", "FeesBalance", c),
				NsFx.Col("Job", "WIPBalance", job), NsFx.Col("Job", "FeesBalance", job),
				NsFx.Col("NominalAnalysis", "Debit", nom) });
		}

		[Fact]
		public void IssuesBatchTransactionAndTokenNumbers()
		{
			string type = Db.Unique("T");
			int staff = NsFx.Staff();
			// Seeds batch 7 for this type, staff and year prefix 31 in WIP, batch 4 in
			// RecurringWIP, and transaction IDs 12 and 9 in the two journals. Prefix 32 matches
			// nothing, so the expected result for it is 0.
			Db.Insert("INSERT INTO WIP(TranType, BatchID, StaffID, YrPrefix) VALUES(@p0, 7, @p1, 31)", type, staff);
			Db.Insert("INSERT INTO RecurringWIP(TranType, BatchID, StaffID, YrPrefix) VALUES(@p0, 4, @p1, 31)", type, staff);
			Db.Insert("INSERT INTO Journal(TranType, TranID) VALUES(@p0, 12)", type);
			Db.Insert("INSERT INTO RecurringJournal(TranType, TranID) VALUES(@p0, 9)", type);
			NsFx.InTran(cmd =>
			{
				Assert.Equal(new[] { 7, 7, 0, 4, 4, 12, 9 }, new[] {
					Functions.GetMaxBatchNumber(cmd, type), Functions.GetMaxBatchNumber(cmd, type, staff, 31), Functions.GetMaxBatchNumber(cmd, type, staff, 32),
					Functions.GetRecurringMaxBatchNumber(cmd, type), Functions.GetRecurringMaxBatchNumber(cmd, type, staff, 31),
					Functions.GetMaxTranID(cmd, type), Functions.GetRecurringMaxTranID(cmd, type) });
				// Each GetMaxID call advances the Token counter by one. When the counter is NULL,
				// it restarts at 1. The rollback at the end puts the Token row back.
				int first = Functions.GetMaxID(cmd, "LastWriteOffBatchID");
				Assert.Equal(first + 1, Functions.GetMaxID(cmd, "LastWriteOffBatchID"));
				// Earlier helpers left their parameters on this shared command, so they are
				// cleared before the raw UPDATE is run.
				cmd.Parameters.Clear();
				cmd.CommandText = "UPDATE TOKEN SET LastWriteOffBatchID = NULL";
				cmd.ExecuteNonQuery();
				Assert.Equal(1, Functions.GetMaxID(cmd, "LastWriteOffBatchID"));
			}, false);
		}

		[Fact]
		public void LooksUpThePeriodOfADate()
		{
			// A random year far from real data keeps this period row from overlapping others.
			int year = NsFx.R(3000, 9000);
			Db.Scalar("INSERT INTO PeriodsDate(PeriodNo, PeriodFromDate, PeriodToDate) VALUES(7, @p0, @p1)", new DateTime(year, 7, 1), new DateTime(year, 7, 31));
			using (var conn = NsFx.C())
			{
				Assert.Equal(7, Functions.GetPeriodNo(conn, new DateTime(year, 7, 15)));
				Assert.Equal(9999, Functions.GetPeriodNo(conn, new DateTime(9999, 12, 30)));
			}
			NsFx.InTran(cmd =>
			{
				Assert.Equal(7, Functions.GetPeriodNo(cmd, new DateTime(year, 7, 31)));
				Assert.Equal(0, Functions.GetPeriodNo(cmd, new DateTime(9999, 12, 30)));
			});
		}
	}

	public class FunctionsRuleTests
	{
		[Fact]
		public void ReversesAndSumsClientAndJobBalances()
		{
			// Two WIP rows share one linked outlay reference: nets 40 and 60, grosses 50 and 70.
			int c = NsFx.Client(0, out int job), link = NsFx.R(100000000, int.MaxValue);
			int w = Db.Insert("INSERT INTO WIP(ClientID, JobID, NetAmount, GrossAmount, LinkedOutlayRefID) VALUES(@p0, @p1, 40, 50, @p2)", c, job, link);
			Db.Insert("INSERT INTO WIP(ClientID, JobID, NetAmount, GrossAmount, LinkedOutlayRefID) VALUES(@p0, @p1, 60, 70, @p2)", c, job, link);
			NsFx.InTran(cmd =>
			{
				Functions.UpdateClientWIPBalance(cmd, false, link);
				Functions.UpdateJobWIPBalance(cmd, false, link);
				Functions.UpdateClientWIPBalance(cmd, w, true, true);
				Functions.UpdateJobWIPBalance(cmd, w, true);
				// The expected client balance of 50 is 100 net from the linked pair less the 50
				// gross of w. The expected job balance of 60 is 100 less w's 40 net. The call for
				// client ID 0 must change neither row.
				Functions.UpdateClientWIPBalance(cmd, 0, 500.0);
			});
			Assert.Equal(50, NsFx.Col("Client", "WIPBalance", c));
			Assert.Equal(60, NsFx.Col("Job", "WIPBalance", job));
		}

		[Fact]
		public void PostsJournalsToAccountAndHeadButNotUnperiodised()
		{
			var head = NsFx.Saved();
			int nom = NsFx.Saved(head.ID, 2).ID, tran = NsFx.R(100000000, int.MaxValue);
			// j credits 25 in period 1, and late debits 9 in period 9999. The test expects late to
			// leave no trace on the account.
			int j = NsFx.Jnl(nom, tran, 0, 25), late = NsFx.Jnl(nom, tran + 1, 9, 0, 9999);
			NsFx.InTran(cmd =>
			{
				Assert.True(Functions.UpdateNomAnalBalance(cmd, j, "Bill", false));
				Functions.UpdateNomAnalBalance(cmd, late, false);
				Functions.UpdateNomAnalBalance(cmd, true, tran, "Bill");
			});
			// After j is posted and its transaction reversed, the account nets to 0, while the
			// head is expected to keep the 25 credit.
			Assert.Equal(0, NsFx.Col("NominalAnalysis", "Credit + Debit", nom));
			Assert.Equal(25, NsFx.Col("NominalAnalysis", "Credit", head.ID));
		}

		[Fact]
		public void RebuildsASupplierBalanceAndPostsWipAnalysis()
		{
			// The supplier's starting balance of 999 must be replaced, not added to: 120 invoiced
			// − (95 paid + 5 discount) − 10 credited = 10.
			int s = Db.Insert("INSERT INTO Supplier(Code, Balance) VALUES(@p0, 999)", Db.Unique("S"));
			foreach (var (type, gross, conv, disc) in new[] { ("Purchase Invoice", 120.0, 0.0, 0.0), ("Payment", 0, 95, 5), ("Purchase Credit Note", 10, 0, 0) })
				Db.Insert("INSERT INTO Journal(SupplierID, TranType, TranSubType, GrossAmount, ConvGrossAmount1, DiscAmount, Debit, Credit) VALUES(@p0, @p1, 'Master Control', @p2, @p3, @p4, 0, 0)", s, type, gross, conv, disc);
			int dr = Db.Insert("INSERT INTO WIPAnalysis(Code, Debit, Credit) VALUES(@p0, 0, 0)", Db.Unique("WA"));
			int cr = Db.Insert("INSERT INTO WIPAnalysis(Code, Debit, Credit) VALUES(@p0, 0, 0)", Db.Unique("WA"));
			int jnl = NsFx.R(100000000, int.MaxValue);
			// One Bill WIP line of 250 is expected to post 250 to the debit analysis row and 250
			// to the credit analysis row, so the two add up to 500.
			Db.Insert("INSERT INTO WIP(JournalID, TranType, WIPDRID, WIPCRID, NetAmount) VALUES(@p0, 'Bill', @p1, @p2, 250)", jnl, dr, cr);
			NsFx.InTran(cmd => Functions.UpdateSupplierBalance(cmd, s));
			NsFx.InTran(cmd => Assert.True(Functions.UpdateWIPBalance(cmd, jnl, "Bill", false)));
			Assert.Equal(10, NsFx.Col("Supplier", "Balance", s));
			Assert.Equal(500, NsFx.Col("WIPAnalysis", "Debit", dr) + NsFx.Col("WIPAnalysis", "Credit", cr));
		}
	}

	public class FunctionsCommandTests
	{
		[Fact]
		public void AppliesEveryAllocationAndPostsOnAUsedCommand()
		{
			// Two allocations of 30 and 20 share one adjustment ID, and AllocAmount is expected to
			// become 50 (30 + 20).
			int wip = Db.Insert("INSERT INTO WIP(NetAmount, AllocAmount) VALUES(100, 0)"), adj = NsFx.R(100000000, int.MaxValue);
			Db.Scalar("INSERT INTO WIPAllocation(WIPId, AdjID, Amount) VALUES(@p0, @p1, 30)", wip, adj);
			Db.Scalar("INSERT INTO WIPAllocation(WIPId, AdjID, Amount) VALUES(@p0, @p1, 20)", wip, adj);
			int nom = NsFx.Saved().ID, j = NsFx.Jnl(nom, NsFx.R(100000000, int.MaxValue), 0, 25);
			int dr = Db.Insert("INSERT INTO WIPAnalysis(Code, Debit, Credit) VALUES(@p0, 0, 0)", Db.Unique("WA"));
			int cr = Db.Insert("INSERT INTO WIPAnalysis(Code, Debit, Credit) VALUES(@p0, 0, 0)", Db.Unique("WA"));
			int jnl = NsFx.R(100000000, int.MaxValue);
			Db.Insert("INSERT INTO WIP(JournalID, TranType, WIPDRID, WIPCRID, NetAmount) VALUES(@p0, 'Bill', @p1, @p2, 40)", jnl, dr, cr);
			// All three helpers share one command inside one transaction, so each runs after
			// another has already used the command. The results are 50 allocated, 25 credited and
			// 40 + 40 = 80 in WIP analysis.
			NsFx.InTran(cmd =>
			{
				Functions.UpdateWIPAllocAmount(cmd, adj, false);
				Assert.True(Functions.UpdateNomAnalBalance(cmd, j, "Bill", false));
				Assert.True(Functions.UpdateWIPBalance(cmd, jnl, "Bill", false));
			});
			Assert.Equal(50, NsFx.Col("WIP", "AllocAmount", wip));
			Assert.Equal(25, NsFx.Col("NominalAnalysis", "Credit", nom));
			Assert.Equal(80, NsFx.Col("WIPAnalysis", "Debit", dr) + NsFx.Col("WIPAnalysis", "Credit", cr));
		}
	}

	// These change the one SETTINGS row that other tests share, so each puts back what it found.
	public class SettingsTests
	{
		/// <summary>
		/// The object gets a new connection, so each call reads the database rather than an earlier
		/// instance.
		/// </summary>
		static clsSettings S() => new clsSettings { Connection = NsFx.C() };
		/// <summary>
		/// Ensures the single Settings row exists, because Keep reads and restores columns of that
		/// row.
		/// </summary>
		static void Row() => Db.Scalar("IF NOT EXISTS (SELECT 1 FROM Settings) INSERT INTO Settings (WIPTrType) VALUES ('Decimal Hours')");
		/// <summary>
		/// Snapshots the listed columns, runs the test, then writes the old values back in finally,
		/// so the restore happens even when an assertion fails. The names are pasted into SQL and
		/// split on commas, so the list must not contain spaces.
		/// </summary>
		static void Keep(string cols, Action act)
		{
			Row();
			object[] old = cols.Split(',').Select(c => Db.Scalar("SELECT " + c + " FROM Settings")).ToArray();
			try { act(); }
			finally { foreach (var (c, i) in cols.Split(',').Select((c, i) => (c, i))) Db.Scalar("UPDATE Settings SET " + c + " = @p0", old[i]); }
		}

		[Fact]
		public void ReadsTheVersionAndRecurringBillValues()
		{
			Keep("CheckVersion,LastRecDate,LastRecNumber,LastRecFreq", () =>
			{
				var s = S();
				Assert.True(s.HasData(), s.ErrorMsg);
				Db.Scalar("UPDATE Settings SET CheckVersion = '5.2.1'");
				s.FetchCheckVersion();
				Assert.Equal("5.2.1", s.CheckVersion);
				// A write followed by a read must return the same date, start number and frequency
				// through RecBillDate, StartNumber and Frequency.
				s.UpdateLastSavedRecValues(new DateTime(2030, 3, 4), 12, "Monthly");
				s.GetLastSavedRecValues();
				Assert.Equal((new DateTime(2030, 3, 4), 12, "Monthly"), (s.RecBillDate, s.StartNumber, s.Frequency));
			});
		}

		[Fact]
		public void SetsAndReadsTheBillFlags()
		{
			Keep("FIXEDBILL,LASTPROFORMACRNOTE", () =>
			{
				var s = S();
				// The bill type and bill kind pick the column; "Credit Note" with "PROFORMA" is
				// expected to write LASTPROFORMACRNOTE. A false flag is stored as "No" and read
				// back as false.
				Assert.True(s.UpdateFixedBillCrNote("Bill", "FIXED", true), s.ErrorMsg);
				Assert.True(s.UpdateFixedBillCrNote("Credit Note", "PROFORMA", false), s.ErrorMsg);
				Assert.True(s.GetFixedBillCrNote("Bill", "FIXED"));
				Assert.False(s.GetFixedBillCrNote("Credit Note", "PROFORMA"));
				Assert.Equal("No", NsFx.Str("SELECT LASTPROFORMACRNOTE FROM Settings"));
			});
		}

		[Fact]
		public void KeepsTheArchivePath()
		{
			Keep("ArchiveDocPath", () =>
			{
				var s = S();
				s.ArchiveDocumentLocation = "/srv/archive";
				Assert.True(s.UpdateArchiveDocPath(), s.ErrorMsg);
				// A second object reads the path back, so the value has to come from the table.
				Assert.Equal("/srv/archive", S().ArcDocPathExists());
			});
		}
	}

	public class SettingsMandatoryTests
	{
		[Fact]
		public void SavesFieldRulesAndLoadsTheSupplierRules()
		{
			string type = Db.Unique("T");
			var s = new clsSettings { Connection = NsFx.C() };
			var recs = new[] { new MandatoryRecord("Phone", "01", true), new MandatoryRecord("Fax", "", false) };
			// Two field rules are saved under a new type. Mandatory true is stored as "Y" and
			// false as "N".
			Assert.True(s.InsertDataToMandatory(type, 2, ref recs), s.ErrorMsg);
			Assert.Equal("Fax N,Phone Y", string.Join(",", new[] { "Fax", "Phone" }.Select(f => f + " " + NsFx.Str("SELECT MANDATORY FROM MANDATORYFIELDS WHERE TYPE=@p0 AND FIELD=@p1", type, f))));

			// SUPPLIERMANDATORY holds one row of supplier defaults; only this test writes it.
			Db.Scalar("DELETE FROM SupplierMandatory");
			var sup = new SupplierMandatoryRecord[44];
			s.FetchSupplierMandatoryData(ref sup);
			Assert.Equal(("Settlement Days", "0", false), (sup[40].Field, sup[40].DefaultValue, sup[40].Mandatory));
			var n = NsFx.Saved();
			string vat = Db.Unique("V");
			Db.Scalar("INSERT INTO SupplierMandatory(RefNo, RefNoMandatory, NominalID, NominalIDMandatory, VATID, CurrencyID, CreditTermsID, SettlementDays, SettlementDisc, CreditLimit) VALUES('R1', 'Yes', @p0, 'yes', @p1, 0, 0, 30, 2.5, 1000)", n.ID, NsFx.Vat(vat, 17.5));
			Assert.True(s.HasSupplierMandatoryData());
			s.FetchSupplierMandatoryData(ref sup);
			// The row is deleted before the assertions, so a failing check still leaves the table
			// empty for the next run.
			Db.Scalar("DELETE FROM SupplierMandatory");
			Assert.Equal(("Ref. No.", "R1", true), (sup[0].Field, sup[0].DefaultValue, sup[0].Mandatory));
			Assert.Equal((n.AccountCode + "    Desc " + n.AccountCode, false), (sup[36].DefaultValue, sup[36].Mandatory));
			// Slot 37 shows the VAT code and rate with a percent sign. Settlement days stay whole,
			// while discount and credit limit get two decimals.
			Assert.Equal(new[] { vat + " 17.5%", "30", "2.50", "1000.00" }, new[] { 37, 40, 41, 42 }.Select(i => sup[i].DefaultValue));
		}

		[Fact]
		public void SavesInvoicePrefixesAndRefusesAnUnknownOption()
		{
			int office = Db.Insert("INSERT INTO Office(Description) VALUES('Head office')");
			var s = new clsSettings { Connection = NsFx.C() };
			var recs = new[] { new InvNoRecord { ID = office, SInvPrefix = "INV", PInvPrefix = "PI", SCrNoPrefix = "CR", PCrNoPrefix = "PC", SStandInv = 100, SProfInv = 200, SStandCr = 300, SProfCr = 400 } };
			// Each record's prefixes and numbers go to the matching Office columns. SStandInv
			// becomes SStandInvNo (100) and SProfCr becomes SProfCrNo (400).
			Assert.True(s.InsertDataForInvoice("Office", 1, ref recs), s.ErrorMsg);
			Assert.Equal("INV 100 CR 400", NsFx.Str("SELECT SInvPrefix + ' ' + CAST(SStandInvNo AS varchar) + ' ' + SCrNoPrefix + ' ' + CAST(SProfCrNo AS varchar) FROM Office WHERE ID=@p0", office));
			// An option other than the known ones must return false and leave a message in
			// ErrorMsg.
			Assert.False(s.InsertDataForInvoice("Region", 1, ref recs));
			Assert.False(string.IsNullOrEmpty(s.ErrorMsg));
		}

		[Fact]
		public void LooksUpDescriptionsNamesAndVatRates()
		{
			var s = new clsSettings { Connection = NsFx.C() };
			var n = NsFx.Saved();
			int pos = Db.Insert("INSERT INTO Position(Description) VALUES('Clerk')");
			int c = NsFx.Client(0, out _);
			string code = NsFx.Str("SELECT Code FROM Client WHERE ID=@p0", c), vat = Db.Unique("V");
			// Nominal codes show code, four spaces, description. Position shows just its
			// description, and the three-argument form returns the named column.
			Assert.Equal(n.AccountCode + "    Desc " + n.AccountCode, s.PopulateDescription("NominalAnalysis", n.ID));
			Assert.Equal("Clerk", s.PopulateDescription("Position", pos));
			Assert.Equal(code, s.PopulateDescription("Client", "Code", c));
			Assert.Equal(code + "    Name " + code, s.PopulateName("Client", c));
			Assert.Equal(vat + " 20%", s.GetVATCodeRate(NsFx.Vat(vat, 20)));
			// An unknown VAT ID and an unknown table both give an empty string rather than an
			// error.
			Assert.Equal("", s.GetVATCodeRate(-1));
			Assert.Equal("", s.PopulateDescription("NoSuchTable", 1));
			Db.Insert("INSERT INTO WIP(TranType, NetAmount) VALUES('Time', 1)");
			// After a Time row is added to WIP, the check with "T" must report a transaction.
			Assert.True(s.IsTransactionExistsInWIP("T"));
		}
	}

	public class AlertSettingsTests
	{
		[Fact]
		public void SavesAndLoadsASectionsSettings()
		{
			string section = Db.Unique("Sec");
			var a = new clsAlertManagerSettings { sqlConn = NsFx.C(), Section = section, Partner = "Yes", EMail = "Yes", Frequency = "Daily", Active = "Yes", ExtraEmail = "x@example.org" };
			// A second InsertData for the same section must update the row, leaving one row that
			// holds the later Partner value.
			Assert.True(a.InsertData());
			a.Partner = "No";
			Assert.True(a.InsertData());
			Assert.Equal(1, NsFx.Num("SELECT COUNT(*) FROM AlertManagerSettings WHERE Section=@p0", section));
			var f = new clsAlertManagerSettings { sqlConn = NsFx.C(), Section = section };
			// The fetch is made by section alone, on a fresh object.
			Assert.True(f.FetchData());
			Assert.Equal(("No", "Daily", "x@example.org"), (f.Partner, f.Frequency, f.ExtraEmail));
		}
	}

	public class ChargeoutRatesTests
	{
		[Fact]
		public void FailedRateGridQueryLeavesTheError()
		{
			// ConnStr is set rather than a connection object. A grid query on a missing table
			// returns an empty table, and the error text names that table (compared in lower
			// case).
			var r = new ChargeoutRates { ConnStr = Db.ConnectionString };
			Assert.Empty(r.FetchGridData(1, "Staff", "NoSuchRates").Rows);
			Assert.Contains("nosuchrates", r.ErrorMsg.ToLower());
		}
	}

	public class ConnectionTests
	{
		[Fact]
		public void OpensAndClosesFromItsParts()
		{
			// Builds a connection from separate parts, then opens, closes and disposes it.
			var c = new Connection("SQLSERVER", "127.0.0.1", "relate", "relate");
			c.Open();
			c.Close();
			c.Dispose();
			// Appending ",1" to the server sets port 1, so Open must throw a SqlException. After
			// ServerName is corrected on the same object, Open must succeed.
			var bad = new Connection("SQLSERVER", "127.0.0.1,1", "relate", "relate");
			Assert.ThrowsAny<SqlException>(() => bad.Open());
			bad.ServerName = "127.0.0.1";
			bad.Open();
			bad.Close();
		}
	}
}

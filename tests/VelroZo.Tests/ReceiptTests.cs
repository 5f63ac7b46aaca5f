/*
 * Integration tests that drive the receipt, recurring receipt, licence posting, client receipt,
 * pending licence, registration and Encrypt classes against a live SQL Server database through the
 * Db helper, then read the tables back to check what was written. RcFx creates the client, job and
 * nominal rows a test needs, and its Post helper calls a receipt's methods in a fixed order:
 * insert the journal, insert WIP, move the client and job fee balances, recalculate the converted
 * amount, all between BeginTransaction and EndTransaction. Every test makes its own rows with
 * fresh codes and transaction IDs, so tests that run side by side look only at their own data.
 * Classes in the same xUnit collection do not run in parallel, which keeps the shared lodgement
 * counter and registration rows from being changed by two tests at once.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using VelroZo;
using Xunit;

namespace VelroZo.Tests
{
	// Rows the receipt tests make: a client with a job, nominals, a bank.
	static class RcFx
	{
		/// <summary>
		/// One Random is shared by every test. Test classes can run in parallel and Random is not
		/// thread safe, so TranID locks on it.
		/// </summary>
		static readonly Random Rnd = new Random();
		/// <summary>
		/// A null from Db.Scalar is read as 0, so the result always converts to a double.
		/// </summary>
		public static double Num(string sql, params object[] a) => Convert.ToDouble(Db.Scalar(sql, a) ?? 0);
		public static int Count(string sql, params object[] a) => Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM " + sql, a));
		/// <summary>
		/// Random.Next excludes its upper bound, so IDs fall from 100000000 up to int.MaxValue - 1,
		/// far above the identity values the helper inserts produce.
		/// </summary>
		public static int TranID() { lock (Rnd) return Rnd.Next(100000000, int.MaxValue); }
		/// <summary>
		/// Inserts a Name row, a Client pointing at it and an 'Audit' Job under that client. Both
		/// start with a fees balance of 0 and the job uses cost centre 1. Returns the client ID and
		/// passes the job ID out.
		/// </summary>
		public static int Client(out int job)
		{
			string code = Db.Unique("C");
			int name = Db.Insert("INSERT INTO Name(Name) VALUES(@p0)", "Name " + code);
			int client = Db.Insert("INSERT INTO Client(Code, NameID, FeesBalance) VALUES(@p0, @p1, 0)", code, name);
			job = Db.Insert("INSERT INTO Job(ClientID, Code, Name, FeesBalance, CostCentreID) VALUES(@p0, @p1, 'Audit', 0, 1)", client, Db.Unique("J"));
			return client;
		}
		public static int Nominal(string bank = "No") =>
			Db.Insert("INSERT INTO NominalAnalysis(Code, Description, IsBankAcc, Debit, Credit) VALUES(@p0, @p0, @p1, 0, 0)", Db.Unique("N"), bank);
		/// <summary>
		/// Builds an unposted receipt in "Add" mode, dated today in period 1 of year flag "C" with
		/// currency factor 1. Gross, net and header total all equal amount. The bank nominal goes
		/// in NominalID and the debtors nominal in AnalysisID, and each call gets a fresh TranID.
		/// </summary>
		public static Receipt NewReceipt(int client, int job, int bank, int debtors, string doc, double amount)
		{
			return new Receipt
			{
				Connection = new SqlConnection(Db.ConnectionString), ConnectionString = Db.ConnectionString,
				Mode = "Add", UserID = 1, ClientID = client, ParentClientID = client, JobID = job, TranID = TranID(), DocNo = doc, RefNo = "CHQ",
				TranDate = DateTime.Today, DocDate = DateTime.Today, PeriodNo = 1, NominalID = bank, AnalysisID = debtors,
				GrossAmount = amount, NetAmount = amount, HeaderTotal = amount, RelateUser = true, DefaultCostID = 1,
				CostCentreID = 1, YearFlag = "C", CurrencyFactor = 1, Reconciled = "No",
			};
		}
		// Posts a client receipt as the receipt screen does: journal, WIP and the fee balances.
		public static Receipt Post(int client, int job, out int bank, out int debtors, double amount = 100, double disc = 0, int discountID = 0, double factor = 1)
		{
			// Each call creates its own bank and debtors nominals, so their balances show only
			// this receipt.
			bank = Nominal("Yes"); debtors = Nominal();
			var r = NewReceipt(client, job, bank, debtors, Db.Unique("L"), amount);
			// Discount and currency factor are set after NewReceipt because NewReceipt fixes the
			// factor at 1.
			r.DiscAmount = disc; r.DiscountID = discountID; r.CurrencyFactor = factor;
			// Every write from here to EndTransaction runs inside the receipt's transaction.
			// Passing ErrorMsg to each Assert.True makes a failed step show the receipt's own
			// message.
			r.BeginTransaction();
			Assert.True(r.InsertData(), r.ErrorMsg);
			Assert.True(r.InsertWIPData(1), r.ErrorMsg);
			// The balances take the amount and the discount. A receipt of 100 with no discount
			// moves both the client and the job from 0 to -100.
			r.UpdateClientFeesBalance(amount, disc);
			r.UpdateJobFeesBalance(job, amount, disc);
			// Runs after the journal and WIP rows exist, because it recalculates amounts on those
			// rows.
			r.RecalculateConvertedAmount();
			r.EndTransaction();
			return r;
		}
	}

	public class ReceiptJobTests
	{
		[Fact]
		public void PostsAClientReceiptToJournalWipAndBalances()
		{
			int c = RcFx.Client(out int j);
			// The factor 1.23456 is chosen so the converted value needs rounding.
			var r = RcFx.Post(c, j, out int bank, out int debtors, 100, factor: 1.23456);
			Assert.Equal(100, RcFx.Num("SELECT DEBIT FROM JOURNAL WHERE ID=@p0 AND TRANSUBTYPE='Master Control'", r.ID));
			// 100 × 1.23456 = 123.456, which is stored as 123.46, so the converted gross on WIP is
			// rounded to two places. The journal's debit stays 100 in the base amount.
			Assert.Equal(123.46, RcFx.Num("SELECT CONVGROSSAMOUNT FROM WIP WHERE JOURNALID=@p0 AND TRANTYPE='Receipt'", r.ID));
			Assert.Equal(100, RcFx.Num("SELECT CREDIT FROM JOURNAL WHERE DOCNO=@p0 AND TRANSUBTYPE='Analysis'", r.DocNo));
			Assert.Equal(100, RcFx.Num("SELECT NETAMOUNT FROM WIP WHERE JOURNALID=@p0 AND TRANTYPE='Receipt'", r.ID));
			// The receipt lowers the fees balance from 0 to -100. The job below moves the same
			// way.
			Assert.Equal(-100, RcFx.Num("SELECT FeesBalance FROM Client WHERE ID=@p0", c));
			Assert.Equal(-100, RcFx.Num("SELECT FeesBalance FROM Job WHERE ID=@p0", j));
			// The debtors nominal is credited with the 100 received.
			Assert.Equal(100, RcFx.Num("SELECT Credit FROM NominalAnalysis WHERE ID=@p0", debtors));
		}

		[Fact]
		public void PostsABankLodgementSplitOverNominals()
		{
			// A lodgement with no client: client, job and debtors are all 0. It needs its own
			// bank, income and VAT nominals.
			int bank = RcFx.Nominal("Yes"), income = RcFx.Nominal(), vat = RcFx.Nominal();
			var r = RcFx.NewReceipt(0, 0, bank, 0, Db.Unique("L"), 120);
			// Net 100 plus VAT 20 gives the gross of 120 passed to NewReceipt.
			r.NonDebtorsID = income; r.VATControlID = vat; r.NetAmount = 100; r.VATAmount = 20;
			var split = new DataTable();
			// These are the column names the split reader looks up. Columns added without a type
			// hold strings, so the row values below are stored as text.
			foreach (string col in "GROSS VATID VATRate VATAmt NomID COSTCENTREID DiscountNet VATCode Narr".Split(' ')) split.Columns.Add(col);
			// One split line: gross 120, VAT 20, posted to the income nominal on cost centre 1
			// with narrative "Rent".
			split.Rows.Add(120, 1, 20, 20, income, 1, "", "S", "Rent");
			r.SplitDataTable = split;
			r.BeginTransaction();
			Assert.True(r.InsertData(), r.ErrorMsg);
			r.EndTransaction();
			Assert.Equal(120, RcFx.Num("SELECT DEBIT FROM JOURNAL WHERE ID=@p0", r.ID));
			// The Analysis and VAT credits add up to the 120 bank debit, so the journal balances.
			Assert.Equal(120, RcFx.Num("SELECT SUM(CREDIT) FROM JOURNAL WHERE DOCNO=@p0 AND TRANSUBTYPE IN ('Analysis', 'VAT')", r.DocNo));
			// A receipt with no client writes no WIP row.
			Assert.Equal(0, RcFx.Count("WIP WHERE DOCNO=@p0", r.DocNo));
		}

		[Fact]
		public void PostsAndReversesTheVATOfAForeignCurrencySplit()
		{
			int bank = RcFx.Nominal("Yes"), income = RcFx.Nominal(), vat = RcFx.Nominal();
			var r = RcFx.NewReceipt(0, 0, bank, 0, Db.Unique("L"), 120);
			// With a currency factor of 2, the VAT control nominal receives 20 / 2 = 10, as the
			// check below shows.
			r.NonDebtorsID = income; r.VATControlID = vat; r.NetAmount = 100; r.VATAmount = 20; r.CurrencyFactor = 2;
			r.SplitDataTable = new DataTable();
			foreach (string col in "GROSS VATID VATRate VATAmt NomID COSTCENTREID DiscountNet VATCode Narr".Split(' ')) r.SplitDataTable.Columns.Add(col);
			r.SplitDataTable.Rows.Add(120, 1, 20, 20, income, 1, "", "S", "Rent");
			r.BeginTransaction();
			Assert.True(r.InsertData(), r.ErrorMsg);
			r.EndTransaction();
			Assert.Equal(10, RcFx.Num("SELECT Credit FROM NominalAnalysis WHERE ID=@p0", vat));
			// Deletion runs on a second Receipt object that is given the same VAT control nominal.
			// Its DelConnection has no connection string.
			var d = new Receipt { DelConnection = new SqlConnection(), Connection = new SqlConnection(Db.ConnectionString),
				ConnectionString = Db.ConnectionString, RelateUser = true, VATControlID = vat };
			Assert.True(d.DeleteData(r.ID, r.TranID, 0, 0, r.DocNo), d.ErrorMsg);
			// Deleting the receipt reverses the VAT credit from 10 back to 0.
			Assert.Equal(0, RcFx.Num("SELECT Credit FROM NominalAnalysis WHERE ID=@p0", vat));
		}

		[Fact]
		public void MovesTheBankAndDebtorsBalancesByTheGrossThatTheirRowsCarry()
		{
			int c = RcFx.Client(out int j), bank = RcFx.Nominal("Yes"), debtors = RcFx.Nominal();
			var r = RcFx.NewReceipt(c, j, bank, debtors, Db.Unique("L"), 120);
			// Gross 120 and net 100 differ on purpose, so the checks can show which of the two the
			// balances follow.
			r.NetAmount = 100;
			r.BeginTransaction();
			Assert.True(r.InsertData(), r.ErrorMsg);
			r.EndTransaction();
			// The single Control row writer has no caller in the library, so it is run on its own.
			var control = typeof(Receipt).GetMethod("InsertControlReceipt", BindingFlags.NonPublic | BindingFlags.Instance);
			// The method takes a command on its own open connection, outside the receipt's
			// transaction. Invoke returns an object, so the result is cast to bool.
			Assert.True((bool)control.Invoke(r, new object[] { new SqlCommand(" ", Db.Open()) }), r.ErrorMsg);
			Assert.Equal(120, RcFx.Num("SELECT DEBIT FROM JOURNAL WHERE DOCNO=@p0 AND TRANSUBTYPE='Control'", r.DocNo));
			// The bank debit and the debtors credit both move by the gross of 120, not the net of
			// 100.
			Assert.Equal(120, RcFx.Num("SELECT Debit FROM NominalAnalysis WHERE ID=@p0", bank));
			Assert.Equal(120, RcFx.Num("SELECT Credit FROM NominalAnalysis WHERE ID=@p0", debtors));
		}

		[Fact]
		public void AFailedWIPStepRollsTheReceiptBack()
		{
			int c = RcFx.Client(out int j);
			var r = RcFx.NewReceipt(c, j, RcFx.Nominal("Yes"), RcFx.Nominal(), Db.Unique("L"), 100);
			r.BeginTransaction();
			// The journal rows are written inside the open transaction before the failing step.
			Assert.True(r.InsertData(), r.ErrorMsg);
			// 1e20 is too large for the WIP amount column, so the next insert fails with an
			// arithmetic overflow.
			r.NetAmount = 1e20;
			Assert.False(r.InsertWIPData(1));
			Assert.Contains("overflow", r.ErrorMsg);
			// No journal rows remain for this document, so the WIP failure rolled back what
			// InsertData had already written.
			Assert.Equal(0, RcFx.Count("JOURNAL WHERE DOCNO=@p0", r.DocNo));
		}

		[Fact]
		public void AFailedFirstQueryOrConnectionReportsItsError()
		{
			// The test opens the connection from Db.Master itself before the call.
			var r = new Receipt { Connection = Db.Master() };
			r.Connection.Open();
			// The first query of the recalculation fails on this connection, and ErrorMsg then
			// mentions the journal.
			r.RecalculateConvertedAmount(1);
			Assert.Contains("journal", r.ErrorMsg.ToLower());
			// With a connection from Db.Down, GetNextLodgementNumber returns an empty string
			// instead of throwing.
			Assert.Equal("", new Receipt { Connection = Db.Down() }.GetNextLodgementNumber("LQ", 1, 6));
		}

		[Fact]
		public void UndoingAnAllocationKeepsTheBillsOtherDiscount()
		{
			int c = RcFx.Client(out int j);
			// The bill starts with 50 allocated and a discount of 5.
			int bill = Db.Insert("INSERT INTO JOURNAL(TRANTYPE, TRANSUBTYPE, ALLOCAMOUNT, DISCAMOUNT, YEARFLAG) VALUES('Sales Invoice', 'Master Control', 50, 5, 'C')");
			var grid = new DataTable();
			foreach (string col in "CLIENTID JOBID ID JOURNALID TRANTYPE TRANDATE THISALLOC DISCOUNT OLDTHISALLOC OLDDISCOUNT".Split(' ')) grid.Columns.Add(col);
			// The grid row had 30 allocated before and now has 0 (THISALLOC 0, OLDTHISALLOC 30).
			// Its old discount was 0.
			grid.Rows.Add(c, j, 0, bill, "Bill", DateTime.Today, 0, 0, 30, 0);
			var r = new Receipt { Connection = Db.Open(), EnhancedLinkedClientFunction = "Yes", ID = RcFx.TranID(), JobDataTable = grid, HeaderTable = new DataTable() };
			// Undoing the row takes back only what it held: 50 - 30 = 20 allocated. The 5 discount
			// stays, since this row's old discount was 0.
			r.AdjustAllocationGrid(j);
			Assert.Equal(20, RcFx.Num("SELECT ALLOCAMOUNT FROM JOURNAL WHERE ID=@p0", bill));
			Assert.Equal(5, RcFx.Num("SELECT DISCAMOUNT FROM JOURNAL WHERE ID=@p0", bill));
		}

		[Fact]
		public void ShowsWhatIsLeftToAllocateOnABill()
		{
			int c = RcFx.Client(out int j), jid = RcFx.TranID();
			// A bill with gross 80, of which 30 is already allocated.
			Db.Scalar("INSERT INTO WIP(JOURNALID, PARENTCLIENTID, CLIENTID, JOBID, DOCNO, TRANDATE, TRANTYPE, TRANSUBTYPE, GROSSAMOUNT, ALLOCAMOUNT, DISCAMOUNT, CONVERSIONRATE, YEARFLAG) VALUES(@p0, @p1, @p1, @p2, 'B7', @p3, 'Bill', 'Bills Raised', 80, 30, 0, 1, 'C')", jid, c, j, DateTime.Today);
			// A matching allocation of 30 against the bill, recorded with the bill's journal ID as
			// DOCID.
			Db.Scalar("INSERT INTO ALLOCATION(DOCID, ADJID, CLIENTID, JOBID, AMOUNT, DISCOUNT) VALUES(@p0, 1, @p1, @p2, 30, 0)", jid, c, j);
			var r = new Receipt { Connection = Db.Open(), EnhancedLinkedClientFunction = "Yes" };
			var cmd = new SqlCommand("", r.Connection);
			DataRow bill = r.FetchAllocGridData(cmd, c, j, 0, false, false).Rows.Cast<DataRow>().Single();
			// Unallocated is 80 - 30 = 50.
			Assert.Equal(50.0, bill["UNALLOCATED"]);
			// GetTotalAllocAmount adds up the ALLOCATION rows for the bill's journal ID: here the
			// single 30.
			Assert.Equal(30, r.GetTotalAllocAmount(cmd, jid, false));
			// The same bill listed for one cost centre, and again for an existing receipt.
			Db.Scalar("UPDATE WIP SET COSTCENTREID=1 WHERE JOURNALID=@p0", jid);
			// The cost centre filter (last argument 1) still finds the bill with the same 50 left.
			Assert.Equal(50.0, r.FetchClientBasedAllocRecords(cmd, c, 0, false, true, 1).Rows.Cast<DataRow>().Single()["UNALLOCATED"]);
			// JOURNALID comes back as text, so it is compared with the string form of the ID.
			Assert.Equal(jid.ToString(), r.FetchClientBasedAllocRecords(cmd, c, 1, false, true, 0).Rows.Cast<DataRow>().Single()["JOURNALID"]);
		}

		[Fact]
		public void AllocatesTheReceiptToEachBillRowInTurn()
		{
			int c = RcFx.Client(out int j);
			// A posted receipt of 50, matching the two bills of 30 and 20 below.
			var r = RcFx.Post(c, j, out _, out _, 50);
			var rows = new DataTable();
			foreach (string col in "ID JOURNALID CLIENTID JOBID TRANTYPE TRANDATE THISALLOC DISCOUNT OLDTHISALLOC OLDDISCOUNT".Split(' ')) rows.Columns.Add(col);
			foreach (int amount in new[] { 30, 20 })
			{
				int bill = RcFx.TranID();
				// Each bill starts unallocated, with its balance equal to its gross.
				int wip = Db.Insert("INSERT INTO WIP(JOURNALID, PARENTCLIENTID, CLIENTID, JOBID, TRANDATE, TRANTYPE, TRANSUBTYPE, GROSSAMOUNT, ALLOCAMOUNT, ALLOCDISC, BALANCE) VALUES(@p0, @p1, @p1, @p2, @p3, 'Bill', 'Bills Raised', @p4, 0, 0, @p4)", bill, c, j, DateTime.Today, amount);
				// THISALLOC asks for each bill's whole amount: 30 and then 20.
				rows.Rows.Add(wip, bill, c, j, "Bill", DateTime.Today, amount, 0, 0, 0);
			}
			var header = new DataTable();
			foreach (string col in "CLIENTID JOBID COSTCENTREID AMOUNT ALLOCATED".Split(' ')) header.Columns.Add(col);
			// The header says the 50 received is fully allocated to this client and job on cost
			// centre 1.
			header.Rows.Add(c, j, 1, 50, 50);
			r.JobDataTable = rows; r.HeaderTable = header;
			r.BeginTransaction();
			r.AdjustAllocationGrid1(j);
			r.EndTransaction();
			// The ALLOCATION rows written under the receipt's ID add up to 30 + 20 = 50.
			Assert.Equal(50, RcFx.Num("SELECT SUM(AMOUNT) FROM ALLOCATION WHERE ADJID=@p0", r.ID));
		}

		[Fact]
		public void RebuildsClientAndJobFeeBalancesFromTheLedger()
		{
			int c = RcFx.Client(out int j);
			// A bill of 300 for the client and job, with no allocation discount.
			Db.Scalar("INSERT INTO WIP(PARENTCLIENTID, CLIENTID, JOBID, TRANTYPE, TRANSUBTYPE, GROSSAMOUNT, ALLOCDISC) VALUES(@p0, @p0, @p1, 'Bill', 'Bills Raised', 300, 0)", c, j);
			RcFx.Post(c, j, out _, out _, 100);
			// Two UPDATE statements in one batch zero both stored balances, so any value read
			// later must come from the rebuild.
			Db.Scalar("UPDATE Client SET FeesBalance=0 WHERE ID=@p0 UPDATE Job SET FeesBalance=0 WHERE ID=@p1", c, j);
			var r = new Receipt { Connection = new SqlConnection(Db.ConnectionString) };
			r.BeginTransaction();
			r.UpdateClientFeesBalance(c);
			r.UpdateClientJobFeesBalance(c);
			r.EndTransaction();
			// The rebuild gives 300 billed - 100 received = 200, for the client and for the job.
			Assert.Equal(200, RcFx.Num("SELECT FeesBalance FROM Client WHERE ID=@p0", c));
			Assert.Equal(200, RcFx.Num("SELECT FeesBalance FROM Job WHERE ID=@p0", j));
			// The check expects no table left whose name starts with Temp_ and ends with the
			// client ID.
			Assert.Equal(0, RcFx.Count("sys.tables WHERE name LIKE @p0", "Temp_%" + c));
		}

		[Fact]
		public void RebuildAddsBothSidesOfADocumentsAllocations()
		{
			// A debit fees journal is settled 30 by a receipt (as DocID) and itself settles 20 of a bill (as AdjID).
			int c = RcFx.Client(out int j), fj = RcFx.TranID(), rec = RcFx.TranID(), bill = RcFx.TranID();
			Db.Scalar("INSERT INTO WIP(JOURNALID, PARENTCLIENTID, CLIENTID, JOBID, TRANTYPE, TRANSUBTYPE, GROSSAMOUNT, ALLOCAMOUNT, ALLOCDISC) VALUES(@p0, @p1, @p1, @p2, 'Fees Journal', 'Bills Raised', 100, 0, 0)", fj, c, j);
			Db.Scalar("INSERT INTO ALLOCATION(DOCID, ADJID, CLIENTID, JOBID, AMOUNT, DISCOUNT) VALUES(@p0, @p1, @p2, @p3, 30, 0)", fj, rec, c, j);
			Db.Scalar("INSERT INTO ALLOCATION(DOCID, ADJID, CLIENTID, JOBID, AMOUNT, DISCOUNT) VALUES(@p0, @p1, @p2, @p3, 20, 0)", bill, fj, c, j);
			var r = new Receipt { Connection = new SqlConnection(Db.ConnectionString) };
			r.BeginTransaction();
			// The client ID is passed twice, once as the parent client and once as the client.
			r.RecalculateJournalAllocAmount(c, c, j);
			r.EndTransaction();
			// Both sides count: 30 as DOCID plus 20 as ADJID gives 50.
			Assert.Equal(50, RcFx.Num("SELECT ALLOCAMOUNT FROM WIP WHERE JOURNALID=@p0", fj));
		}

		[Fact]
		public void RebuildThatFailsPartWaySaysSoAndUndoesItsWork()
		{
			// Two allocations of a bill whose sum is too large for the work table make a statement fail.
			int c = RcFx.Client(out int j), bill = RcFx.TranID();
			Db.Scalar("INSERT INTO WIP(JOURNALID, PARENTCLIENTID, CLIENTID, JOBID, TRANTYPE, TRANSUBTYPE, GROSSAMOUNT, ALLOCAMOUNT, ALLOCDISC) VALUES(@p0, @p1, @p1, @p2, 'Bill', 'Bills Raised', 150, 70, 0)", bill, c, j);
			// Each amount is 6e13, so two of them add up to 1.2e14.
			string alloc = "INSERT INTO ALLOCATION(DOCID, ADJID, CLIENTID, JOBID, AMOUNT, DISCOUNT) VALUES(@p0, @p1, @p2, @p3, 60000000000000, 0)";
			Db.Scalar(alloc, bill, RcFx.TranID(), c, j);
			Db.Scalar(alloc, bill, RcFx.TranID(), c, j);
			var r = new Receipt { Connection = new SqlConnection(Db.ConnectionString) };
			r.BeginTransaction();
			// The rebuild returns false and leaves its error message in ErrorMsg.
			Assert.False(r.RecalculateJournalAllocAmount(c, c, j));
			Assert.Contains("overflow", r.ErrorMsg);
			// The bill's ALLOCAMOUNT is back at its starting 70, so the updates made before the
			// failure were undone.
			Assert.Equal(70, RcFx.Num("SELECT ALLOCAMOUNT FROM WIP WHERE JOURNALID=@p0", bill));
		}

		[Fact]
		public void ListsAndLooksUpPostedReceipts()
		{
			int c = RcFx.Client(out int j);
			var r = RcFx.Post(c, j, out int bank, out _, 75);
			string bankName = Db.Scalar("SELECT Description FROM NominalAnalysis WHERE ID=@p0", bank).ToString();
			// The grid is filtered by the bank's description and by "Current Year Transactions".
			// The posted receipt shows its 75 in TOTAL.
			var grid = r.FetchGridData(bankName, "Current Year Transactions");
			Assert.Equal(75.0, grid.Rows.Cast<DataRow>().Single(x => (string)x["DOCNO"] == r.DocNo)["TOTAL"]);
			var batch = r.FetchBatchData("C");
			Assert.Equal(c.ToString(), batch.Rows.Cast<DataRow>().Single()["CLIENTID"]);
			// GetTranID returns the TranID stored for the receipt's journal ID.
			Assert.Equal(r.TranID, r.GetTranID(r.ID));
			int child = RcFx.Client(out _);
			// Links a second client under this one with the link type 'Linked for Billing'.
			Db.Scalar("INSERT INTO ClientLink(MasterID, ChildID, LinkType) VALUES(@p0, @p1, 'Linked for Billing')", c, child);
			// FetchData returns the converted gross of 75. It also fills ClientLink with the
			// linked client's ID as text.
			Assert.Equal(75.0, r.FetchData().Rows.Cast<DataRow>().Single()["CONVGROSSAMOUNT"]);
			Assert.Equal(child.ToString(), r.ClientLink);
		}

		[Fact]
		public void DeletesAReceiptAndReversesItsBalances()
		{
			int c = RcFx.Client(out int j);
			var r = RcFx.Post(c, j, out _, out int debtors, 40);
			var d = new Receipt { DelConnection = new SqlConnection(), Connection = new SqlConnection(Db.ConnectionString),
				ConnectionString = Db.ConnectionString, RelateUser = true };
			// DeleteData takes the journal ID, TranID, client, job and document number of the
			// receipt to remove.
			Assert.True(d.DeleteData(r.ID, r.TranID, c, j, r.DocNo), d.ErrorMsg);
			Assert.Equal(0, RcFx.Count("JOURNAL WHERE DOCNO=@p0", r.DocNo));
			Assert.Equal(0, RcFx.Count("WIP WHERE JOURNALID=@p0", r.ID));
			// The client and job balances go from -40 back to 0.
			Assert.Equal(0, RcFx.Num("SELECT FeesBalance FROM Client WHERE ID=@p0", c));
			Assert.Equal(0, RcFx.Num("SELECT FeesBalance FROM Job WHERE ID=@p0", j));
			// A second receipt deleted by the same object, its WIP row holding no discount.
			var r2 = RcFx.Post(c, j, out _, out _, 25);
			// Setting ALLOCDISC to NULL checks that the reversal still works when the discount has
			// no value.
			Db.Scalar("UPDATE WIP SET ALLOCDISC=NULL WHERE JOURNALID=@p0", r2.ID);
			// The object that made the first deletion is used again.
			d.DeleteReceiptData(r2.ID);
			Assert.Equal(0, RcFx.Count("WIP WHERE JOURNALID=@p0", r2.ID));
			// The job goes from -25 back to 0, so the NULL discount did not stop the balance from
			// being reversed.
			Assert.Equal(0, RcFx.Num("SELECT FeesBalance FROM Job WHERE ID=@p0", j));
		}

		[Fact]
		public void RenamesATemporaryLodgementNumber()
		{
			int c = RcFx.Client(out int j);
			var r = RcFx.Post(c, j, out _, out _, 10);
			string temp = r.DocNo;
			// The number made at posting is replaced. The old number is passed to the update calls
			// so they can find the rows.
			r.DocNo = Db.Unique("LD");
			r.HeaderNarration = "Lodged";
			Assert.True(r.UpdateJournalHeader(temp), r.ErrorMsg);
			Assert.True(r.UpdateWIPHeader(temp), r.ErrorMsg);
			// The two journal rows and the one WIP row the posting made now all carry the new
			// number.
			Assert.Equal(2, RcFx.Count("JOURNAL WHERE DOCNO=@p0", r.DocNo));
			Assert.Equal(1, RcFx.Count("WIP WHERE DOCNO=@p0", r.DocNo));
			// The new number is in use, so it counts as a duplicate.
			Assert.True(r.IsDuplicateLodgement(r.DocNo));
		}

		[Fact]
		public void LinksClientPaymentsToTheReceipt()
		{
			int c = RcFx.Client(out int j);
			var r = RcFx.Post(c, j, out _, out _, 10);
			// A client payment of 10 to link to the receipt.
			int pay = Db.Insert("INSERT INTO ClientPayments(ClientID, Amount) VALUES(@p0, 10)", c);
			Assert.True(r.UpdateClientPaymentWithReceiptID(r.ID, pay), r.ErrorMsg);
			Assert.True(r.UpdateClientPaymentRefID(r.ID, pay.ToString()), r.ErrorMsg);
			// The receipt's journal row now holds the payment's ID in CLIENTACCREFID.
			Assert.Equal(pay.ToString(), Db.Scalar("SELECT CLIENTACCREFID FROM JOURNAL WHERE ID=@p0", r.ID));
		}

		[Fact]
		public void RepairsTheDiscountJournalOfAReceipt()
		{
			int c = RcFx.Client(out int j), discount = RcFx.Nominal();
			// Two receipts share one discount nominal: 90 with a discount of 10, and 80 with a
			// discount of 20.
			var r = RcFx.Post(c, j, out _, out _, 90, 10, discount);
			var r2 = RcFx.Post(c, j, out _, out _, 80, 20, discount);
			string lines = "JOURNAL WHERE DOCNO=@p0 AND TRANSUBTYPE='Analysis' AND (NOMINALID=@p1 OR ANALYSISID=@p1)";
			// Each discounted receipt has two Analysis lines on the discount nominal.
			Assert.Equal(2, RcFx.Count(lines, r.DocNo, discount));
			// A pool of three connections is enough for the repair as long as it closes each one it opens.
			var fix = new Receipt { Connection = new SqlConnection(Db.ConnectionString + ";Max Pool Size=3;Connect Timeout=2"), DiscountID = discount, DefaultCostID = 1, CurrencyFactor = 1 };
			// Clears the discount lines of the first receipt only.
			fix.ClearDiscountJournal(r.ID);
			Assert.Equal(0, RcFx.Count(lines, r.DocNo, discount));
			// Rebuilds by client: the first receipt gets its two lines back and the second receipt
			// still has exactly two, not four.
			fix.InsertDiscountAnalysis(c);
			Assert.Equal(2, RcFx.Count(lines, r.DocNo, discount));
			Assert.Equal(2, RcFx.Count(lines, r2.DocNo, discount));
		}

		[Fact]
		public void RepairsTheDiscountJournalOfAReceiptWithoutADocumentDate()
		{
			int c = RcFx.Client(out int j), discount = RcFx.Nominal();
			var r = RcFx.Post(c, j, out _, out _, 90, 10, discount);
			// Removes the document date from the receipt's master journal row.
			Db.Scalar("UPDATE JOURNAL SET DOCDATE=NULL WHERE ID=@p0", r.ID);
			var fix = new Receipt { Connection = new SqlConnection(Db.ConnectionString), DiscountID = discount, DefaultCostID = 1, CurrencyFactor = 1 };
			fix.ClearDiscountJournal(r.ID);
			fix.InsertDiscountAnalysis(c);
			// Both rebuilt discount lines have a NULL DOCDATE, matching the master row.
			Assert.Equal(2, RcFx.Count("JOURNAL WHERE DOCNO=@p0 AND TRANSUBTYPE='Analysis' AND (NOMINALID=@p1 OR ANALYSISID=@p1) AND DOCDATE IS NULL", r.DocNo, discount));
		}

		[Fact]
		public void PostsAClientCostCentreLineWithAndWithoutADocumentDate()
		{
			int c = RcFx.Client(out int j);
			var r = RcFx.NewReceipt(c, j, RcFx.Nominal("Yes"), RcFx.Nominal(), Db.Unique("L"), 100);
			// The cost centre line is written through SaveComm, a command on its own open
			// connection.
			r.SaveComm = new SqlCommand(" ", Db.Open());
			// This call runs while DocDate is still today, so its credit of 60 is dated today.
			Assert.True(r.InsertCostCentreAnalysisClientReceipt(r.SaveComm, j, 1, 60), r.ErrorMsg);
			// DocDate.MinValue is the value for "no document date". A new open connection is set
			// for the control-data call.
			r.DocDate = DateTime.MinValue; r.Connection = Db.Open();
			// The control-data call writes a credit and a debit of 40. Both are stored with a NULL
			// DOCDATE, as the checks below show.
			Assert.True(r.InsertClientReceiptAnalysisControlData("Yes", j, 1, 40), r.ErrorMsg);
			Assert.Equal(1, RcFx.Count("JOURNAL WHERE DOCNO=@p0 AND CREDIT=60 AND DOCDATE=@p1", r.DocNo, DateTime.Today));
			Assert.Equal(1, RcFx.Count("JOURNAL WHERE DOCNO=@p0 AND CREDIT=40 AND DOCDATE IS NULL", r.DocNo));
			Assert.Equal(1, RcFx.Count("JOURNAL WHERE DOCNO=@p0 AND DEBIT=40 AND DOCDATE IS NULL", r.DocNo));
		}

		[Fact]
		public void LocksTheReceiptAndItsClient()
		{
			int c = RcFx.Client(out int j);
			var r = new Receipt { Connection = new SqlConnection(Db.ConnectionString), UserID = 1, ID = RcFx.TranID(), ClientID = c };
			// The lock covers the receipt and its client. The client's lock item is "CA:" followed
			// by the client ID.
			Assert.True(r.SetLock("Receipt"), r.ErrorMsg);
			Assert.Equal(1, RcFx.Count("UserLock WHERE LockItem=@p0", "CA:" + c));
			var other = new Receipt { Connection = new SqlConnection(Db.ConnectionString), UserID = 2, ID = r.ID, ClientID = c };
			// A second user asking for the same receipt is refused, and the message names the
			// item.
			Assert.False(other.SetLock("Receipt"));
			Assert.EndsWith("this Receipt", other.ErrorMsg);
			Assert.True(r.ReleaseLock(), r.ErrorMsg);
			// ReleaseLock removes both items: "RE:" plus the receipt ID and "CA:" plus the client
			// ID.
			Assert.Equal(0, RcFx.Count("UserLock WHERE LockItem IN (@p0, @p1)", "RE:" + r.ID, "CA:" + c));
		}
	}

	/// <summary>
	/// Both lodgement classes read and advance the same counter in TOKEN, so this collection makes
	/// them run one after the other.
	/// </summary>
	[Collection("Lodgement numbers")]
	public class ReceiptLodgementTests
	{
		[Fact]
		public void IssuesTheNextLodgementNumberAndSkipsOnesInUse()
		{
			var r = new Receipt { Connection = new SqlConnection(Db.ConnectionString) };
			// Prefix "LQ", then a six-digit number padded with zeros.
			string first = r.GetNextLodgementNumber("LQ", 1, 6);
			Assert.Matches("^LQ[0-9]{6}$", first);
			int n = int.Parse(first.Substring(2));
			// Occupies the next number with a journal row. For example, if first is LQ000041, this
			// inserts LQ000042.
			Db.Scalar("INSERT INTO JOURNAL(DOCNO, TRANTYPE, TRANSUBTYPE, YEARFLAG) VALUES(@p0, 'Receipt', 'Master Control', 'C')", "LQ" + (n + 1).ToString("D6"));
			// The number in use is skipped, so the next one issued is n + 2, for example LQ000043.
			Assert.Equal("LQ" + (n + 2).ToString("D6"), r.GetNextLodgementNumber("LQ", 1, 6));
			// The counter stored in TOKEN moves on to the number issued.
			Assert.Equal(n + 2, RcFx.Num("SELECT LASTLODGEMENTNO FROM TOKEN"));
		}
	}

	public class RecReceiptTests
	{
		/// <summary>
		/// A monthly standing-order template of 50 gross: 12 entries starting today, with fresh
		/// bank and debtors nominals. Auto-allocation is off unless "Yes" is passed.
		/// </summary>
		static RecReceipt Template(int c, int j, int tid, string doc, string auto = "No")
		{
			return new RecReceipt
			{
				Connection = new SqlConnection(Db.ConnectionString), ConnString = Db.ConnectionString, Mode = "Add", UserID = 1,
				TranID = tid, ClientID = c, JobID = j, DocNo = doc, RefNo = "SO", PayType = "Standing Order",
				NominalID = RcFx.Nominal("Yes"), AnalysisID = RcFx.Nominal(), GrossAmount = 50, NetAmount = 50, AutoAllocate = auto,
				FirstEntry = DateTime.Today, NoOfEntries = 12, Frequency = "Monthly", OnHold = "No", CostCentreID = 1,
				DefaultCostID = 1, CurrencyFactor = 1, BankCurrencyFactor = 1,
			};
		}

		[Fact]
		public void MaintainsARecurringReceiptTemplate()
		{
			int c = RcFx.Client(out int j), tid = RcFx.TranID();
			var r = Template(c, j, tid, Db.Unique("RR"));
			Assert.True(r.InsertData(), r.ErrorMsg);
			// Adding the template writes three RECURRINGJOURNAL rows under its TranID.
			Assert.Equal(3, RcFx.Count("RECURRINGJOURNAL WHERE TRANID=@p0 AND TRANTYPE='Receipt'", tid));
			// The edit runs on a Connection with no connection string; ConnString is still set on
			// the object.
			r.Mode = "Edit"; r.NoOfEntries = 6; r.Connection = new SqlConnection();
			Assert.True(r.InsertData(), r.ErrorMsg);
			// The edit leaves three rows, so it replaces the template's rows rather than adding to
			// them.
			Assert.Equal(3, RcFx.Count("RECURRINGJOURNAL WHERE TRANID=@p0", tid));
			r.Connection = new SqlConnection(Db.ConnectionString);
			// NOOFENTRIES comes back as the string "6".
			Assert.Equal("6", r.FetchData().Rows[0]["NOOFENTRIES"]);
			// The licence-manager class reads the same template by ID.
			var l = new RecReceiptFromLicenceManager { Connection = r.Connection, ID = r.ID };
			Assert.Equal("6", l.FetchData().Rows[0]["NOOFENTRIES"]);
			Assert.True(r.DeleteRecurringReceipts(tid), r.ErrorMsg);
			Assert.Equal(0, RcFx.Count("RECURRINGJOURNAL WHERE TRANID=@p0", tid));
		}

		[Fact]
		public void PostsADueEntryAndAllocatesItToAnOpenBill()
		{
			int c = RcFx.Client(out int j), tid = RcFx.TranID();
			// An open bill of 30, dated five days ago.
			int bill = Db.Insert("INSERT INTO WIP(JOURNALID, CLIENTID, JOBID, DOCNO, TRANDATE, TRANTYPE, TRANSUBTYPE, GROSSAMOUNT, NETAMOUNT, ALLOCAMOUNT, DISCAMOUNT, BALANCE, YEARFLAG) VALUES(@p0, @p1, @p2, 'B1', @p3, 'Bill', 'Bills Raised', 30, 30, 0, 0, 30, 'C')", RcFx.TranID(), c, j, DateTime.Today.AddDays(-5));
			string doc = Db.Unique("RR");
			var r = Template(c, j, tid, doc, "Yes");
			Assert.True(r.InsertData(), r.ErrorMsg);
			// Both connections are replaced with ones that have no connection string before
			// posting.
			r.Connection = new SqlConnection(); r.TranConnection = new SqlConnection();
			// Posts one due entry of the template dated today.
			Assert.True(r.InsertIntoMainJournalTable(tid, DateTime.Today, 1, 1, false), r.ErrorMsg);
			Assert.Equal(3, RcFx.Count("JOURNAL WHERE DOCNO=@p0 AND TRANTYPE='Receipt'", doc));
			// The master row counts one posted entry, and EntriesPosted on the object agrees.
			Assert.Equal(1, RcFx.Num("SELECT ENTRIESPOSTED FROM RECURRINGJOURNAL WHERE TRANID=@p0 AND TRANSUBTYPE='Master Control'", tid));
			Assert.Equal(1, r.EntriesPosted);
			// The client's balance drops from 0 by the 50 received.
			Assert.Equal(-50, RcFx.Num("SELECT FeesBalance FROM Client WHERE ID=@p0", c));
			// The receipt is auto-allocated to the bill. The bill owes only 30, so 30 of the 50 is
			// allocated on both the bill and the receipt's WIP row.
			Assert.Equal(30, RcFx.Num("SELECT ALLOCAMOUNT FROM WIP WHERE ID=@p0", bill));
			Assert.Equal(30, RcFx.Num("SELECT ALLOCAMOUNT FROM WIP WHERE DOCNO=@p0 AND TRANTYPE='Receipt'", doc));
		}

		[Fact]
		public void ASplitTemplateOverTwoNominalsKeepsItsAnalysisOnTheMasterRow()
		{
			int tid = RcFx.TranID();
			var r = Template(0, 0, tid, Db.Unique("RR"));
			r.SplitDataTable = new DataTable();
			foreach (string col in "GROSS VATID VATRate VATAmt NomID COSTCENTREID DiscountNet VATCode Narr".Split(' ')) r.SplitDataTable.Columns.Add(col);
			// The two split lines, 30 for "Rent" and 20 for "Rates", go to separate nominals and
			// add up to the template's 50.
			r.SplitDataTable.Rows.Add(30, 0, 0, 0, RcFx.Nominal(), 1, "", "", "Rent");
			r.SplitDataTable.Rows.Add(20, 0, 0, 0, RcFx.Nominal(), 1, "", "", "Rates");
			Assert.True(r.InsertData(), r.ErrorMsg);
			// The master row keeps the template's own AnalysisID rather than either split nominal.
			Assert.Equal(r.AnalysisID, RcFx.Num("SELECT ANALYSISID FROM RECURRINGJOURNAL WHERE TRANID=@p0 AND TRANSUBTYPE='Master Control'", tid));
		}

		[Fact]
		public void LocksTheTemplate()
		{
			var r = new RecReceipt { Connection = new SqlConnection(Db.ConnectionString), UserID = 1, ID = RcFx.TranID() };
			// The lock item is "RE:" followed by the template ID.
			Assert.True(r.SetLock(), r.ErrorMsg);
			var other = new RecReceipt { Connection = new SqlConnection(Db.ConnectionString), UserID = 2, ID = r.ID };
			Assert.False(other.SetLock());
			Assert.EndsWith("this Recurring Receipt", other.ErrorMsg);
			Assert.True(r.ReleaseLock(), r.ErrorMsg);
			Assert.Equal(0, RcFx.Count("UserLock WHERE LockItem=@p0", "RE:" + r.ID));
		}
	}

	public class RecReceiptRollbackTests
	{
		[Fact]
		public void AFailedStepRollsTheWholeTemplateBack()
		{
			int c = RcFx.Client(out int j), tid = RcFx.TranID();
			// A gross of 1e20 overflows the amount column, so the insert fails.
			var r = new RecReceipt { Connection = new SqlConnection(), ConnString = Db.ConnectionString, Mode = "Add", TranID = tid,
				ClientID = c, JobID = j, GrossAmount = 1e20, FirstEntry = DateTime.Today };
			Assert.False(r.InsertData());
			Assert.Contains("overflow", r.ErrorMsg);
			// The licence-manager insert with the same TranID also fails.
			var l = new RecReceiptFromLicenceManager { Connection = new SqlConnection(), ConnString = Db.ConnectionString, TranID = tid,
				GrossAmount = 1e20, SplitDataTable = new DataTable() };
			Assert.False(l.InsertData());
			// No RECURRINGJOURNAL rows remain for the TranID, so any rows written before the
			// failure were rolled back.
			Assert.Equal(0, RcFx.Count("RECURRINGJOURNAL WHERE TRANID=@p0", tid));
		}
	}

	/// <summary>
	/// Shares the collection with the receipt lodgement tests because both advance the same
	/// counter.
	/// </summary>
	[Collection("Lodgement numbers")]
	public class RecReceiptLodgementTests
	{
		[Fact]
		public void IssuesLodgementNumbersFromTheToken()
		{
			var r = new RecReceipt { Connection = new SqlConnection(), ConnString = Db.ConnectionString };
			string first = r.GetNextLodgementNumber("RQ", 1);
			string second = r.GetNextLodgementNumber("RQ", 1);
			// Two calls in a row differ by one in the numeric part after the two-letter prefix.
			Assert.Equal(int.Parse(first.Substring(2)) + 1, int.Parse(second.Substring(2)));
		}
	}

	public class LicenceReceiptTests
	{
		/// <summary>
		/// VAT is net / 5 and gross is net × 1.2. For example, a net of 100 gives VAT 20 and gross
		/// 120. The licence is yearly with 12 entries, not on hold, and selected.
		/// </summary>
		static int Licence(int c, int j, double net, string status = "Active") =>
			Db.Insert("INSERT INTO ProductLicence(ClientID, JobID, FirstEntry, NoOfEntries, EntriesPosted, Frequency, PutOnHold, TotalNet, TotalVATAmount, TotalGrossAmount, TotalVATCode, Licence_Status, Selected) VALUES(@p0, @p1, @p2, 12, 0, 'Yearly', 'No', @p3, @p4, @p5, 'S', @p6, 'Yes')",
				c, j, DateTime.Today, net, net / 5, net * 1.2, status);
		/// <summary>
		/// Builds a licence receipt poster with its own document number. Auto-allocation is off,
		/// and TranConnection has no connection string.
		/// </summary>
		static RecReceiptFromLicenceManager Poster(int c, int j, int bank, int debtors, double gross) => new RecReceiptFromLicenceManager
		{
			Connection = new SqlConnection(Db.ConnectionString), TranConnection = new SqlConnection(), ConnString = Db.ConnectionString,
			UserID = 1, ClientID = c, JobID = j, NominalID = bank, AnalysisID = debtors, GrossAmount = gross, NetAmount = gross,
			DocNo = Db.Unique("LM"), AutoAllocate = "No", CurrencyFactor = 1, BankCurrencyFactor = 1,
		};

		[Fact]
		public void ListsDueLicencesAndPostsReceiptsUnderOneHeader()
		{
			int c = RcFx.Client(out int j), bank = RcFx.Nominal("Yes"), debtors = RcFx.Nominal();
			// Two active licences (gross 120 and 60) and one cancelled licence.
			int l1 = Licence(c, j, 100), l2 = Licence(c, j, 50), done = Licence(c, j, 70, "Cancelled");
			// Rows are filtered to this client because the pending list includes other tests'
			// licences.
			var due = new RecMultiJournalFromLicence { Connection = new SqlConnection(Db.ConnectionString) }.FetchPendingData()
				.Rows.Cast<DataRow>().Where(x => (int)x["ClientID"] == c).ToList();
			// Only the two active licences are due; the cancelled one is left out.
			Assert.Equal(new[] { l1, l2 }, due.Select(x => (int)x["ID"]).OrderBy(x => x));
			// The gross comes back as a decimal: 100 × 1.2 = 120.
			Assert.Equal(120m, due.Single(x => (int)x["ID"] == l1)["GrossAmount"]);
			var p1 = Poster(c, j, bank, debtors, 120);
			// Convert.ToDateTime(null) returns DateTime.MinValue.
			Assert.True(p1.InsertIntoMainJournalTable(l1, DateTime.Today, Convert.ToDateTime(null), 1, 1, false), p1.ErrorMsg);
			var p2 = Poster(c, j, bank, debtors, 60);
			Assert.True(p2.InsertIntoMainJournalTable(l2, DateTime.Today, Convert.ToDateTime(null), 1, 1, false), p2.ErrorMsg);
			// The second posting joins the first one's header and takes its document number.
			Assert.Equal(p1.DocNo, p2.DocNo);
			// The header total is 120 + 60 = 180.
			Assert.Equal(180, RcFx.Num("SELECT HEADERTOTAL FROM JOURNAL WHERE ID=@p0", p1.ID));
			// Only one Master Control row exists for the client after both postings.
			Assert.Equal(1, RcFx.Count("JOURNAL WHERE CLIENTID=@p0 AND TRANSUBTYPE='Master Control'", c));
			Assert.Equal(0, RcFx.Num("SELECT COSTCENTREID FROM JOURNAL WHERE ID=@p0", p1.ID));
			// Each licence adds one Control row and one Analysis row, four in all.
			Assert.Equal(4, RcFx.Count("JOURNAL WHERE CLIENTID=@p0 AND TRANSUBTYPE IN ('Control', 'Analysis')", c));
			// The client balance falls by 120 + 60 = 180.
			Assert.Equal(-180, RcFx.Num("SELECT FeesBalance FROM Client WHERE ID=@p0", c));
		}

		[Fact]
		public void PostsTheCallersAllocationsForAJobWithoutACostCentre()
		{
			int c = RcFx.Client(out int j);
			// Removes the job's cost centre so the posting runs with none.
			Db.Scalar("UPDATE Job SET CostCentreID=NULL WHERE ID=@p0", j);
			int bill = Db.Insert("INSERT INTO WIP(JOURNALID, CLIENTID, JOBID, DOCNO, TRANDATE, TRANTYPE, TRANSUBTYPE, GROSSAMOUNT, NETAMOUNT, ALLOCAMOUNT, DISCAMOUNT, BALANCE, YEARFLAG) VALUES(@p0, @p1, @p2, 'B1', @p3, 'Bill', 'Bills Raised', 30, 30, 0, 0, 30, 'C')", RcFx.TranID(), c, j, DateTime.Today);
			var p = Poster(c, j, RcFx.Nominal("Yes"), RcFx.Nominal(), 60);
			// Loads the allocation grid for the client and job. The only open bill is its first
			// row.
			p.AllocationDataTable = p.FetchAllocGridData(new SqlCommand("", Db.Open()), c, j, 0, false);
			// The caller asks for 20 of the bill's 30.
			p.AllocationDataTable.Rows[0]["THISALLOC"] = 20;
			Assert.True(p.InsertIntoMainJournalTable(Licence(c, j, 50), DateTime.Today, Convert.ToDateTime(null), 1, 1, false), p.ErrorMsg);
			// The bill is allocated exactly the 20 the caller set, not the whole 30 it owes.
			Assert.Equal(20, RcFx.Num("SELECT ALLOCAMOUNT FROM WIP WHERE ID=@p0", bill));
		}

		[Fact]
		public void LocksTheLicenceWhileItIsPosted()
		{
			var m = new RecMultiJournalFromLicence { Connection = new SqlConnection(Db.ConnectionString), TranID = RcFx.TranID(), TranType = "Bill", LastChangedBy = 1 };
			// Locks a recurring bill's TranID on behalf of user 1.
			Assert.True(m.SetLock(), m.ErrorMsg);
			var other = new RecMultiJournalFromLicence { Connection = new SqlConnection(Db.ConnectionString), TranID = m.TranID, TranType = "Bill", LastChangedBy = 2 };
			Assert.False(other.SetLock());
			// The refusal message names the transaction type, here "Recurring Bill".
			Assert.EndsWith("this Recurring Bill", other.ErrorMsg);
			Assert.True(m.ReleaseLock(), m.ErrorMsg);
			// A licence receipt poster then takes and releases a lock on the same ID.
			var p = new RecReceiptFromLicenceManager { Connection = new SqlConnection(Db.ConnectionString), UserID = 1, ID = m.TranID };
			Assert.True(p.SetLock(), p.ErrorMsg);
			Assert.True(p.ReleaseLock(), p.ErrorMsg);
			// No UserLock row ending in this ID remains, whatever its prefix.
			Assert.Equal(0, RcFx.Count("UserLock WHERE LockItem LIKE @p0", "%:" + m.TranID));
		}
	}

	public class ReceiptClientReceiptsTests
	{
		[Fact]
		public void MaintainsClientReceipts()
		{
			int c = RcFx.Client(out int j);
			int type = Db.Insert("INSERT INTO ReceiptType(Description) VALUES('Cheque')");
			// A client bank starting with a balance of 500, linked to the client through
			// ClientBankLink.
			int bank = Db.Insert("INSERT INTO BankMaster(BankCode, BankName, Balance) VALUES(@p0, 'Client Bank', 500)", Db.Unique("B"));
			Db.Scalar("INSERT INTO ClientBankLink(ClientID, BankID) VALUES(@p0, @p1)", c, bank);
			var cr = new ClientReceipts { Connection = new SqlConnection(Db.ConnectionString), TranDate = DateTime.Today, ClientID = c,
				JobID = j, BankID = bank, RefNo = "R1", ReceiptID = type, Note = "Fees", Amount = 25, UserID = 1 };
			Assert.True(cr.InsertData(), cr.ErrorMsg);
			int id = Convert.ToInt32(Db.Scalar("SELECT ID FROM ClientReceipt WHERE ClientID=@p0", c));
			// The grid shows the receipt with its receipt type's description.
			Assert.Contains(cr.FetchGridData().Rows.Cast<DataRow>(), x => (int)x["ID"] == id && (string)x["Description"] == "Cheque");
			var load = new ClientReceipts { Connection = cr.Connection, ID = id };
			Assert.True(load.FetchData(), load.ErrorMsg);
			Assert.Equal(25, load.Amount);
			// FetchData fills in the bank's name as well as the amount.
			Assert.Equal("Client Bank", load.Bank);
			load.Amount = 40;
			Assert.True(load.UpdateData(), load.ErrorMsg);
			Assert.Equal(40, RcFx.Num("SELECT Amount FROM ClientReceipt WHERE ID=@p0", id));
			// Every call below runs against a connection from Db.Down.
			Assert.False(new ClientReceipts { Connection = Db.Down(), ID = id }.FetchData());
			var down = new ClientReceipts { Connection = Db.Down(), ID = id, TranDate = DateTime.Today, UserID = 1 };
			// Each call returns false. Because of ||, all three run only while each one returns
			// false.
			Assert.False(down.InsertData() || down.UpdateData() || down.DeleteClientReceipt());
			load.Connection = Db.Down();
			Assert.False(load.UpdateData() || load.DeleteClientReceipt());
			// Switches back to the working connection before deleting.
			load.Connection = cr.Connection;
			Assert.True(load.DeleteClientReceipt(), load.ErrorMsg);
			Assert.Equal(0, RcFx.Count("ClientReceipt WHERE ID=@p0", id));
		}
	}

	public class LicencePendingTests
	{
		[Fact]
		public void MaintainsLicenceRequests()
		{
			int c = RcFx.Client(out int j);
			var p = new PendingLicence { Connection = new SqlConnection(Db.ConnectionString), ClientID = c, JobID = j, NoUsers = 3,
				NoClients = 50, RenewalDate = DateTime.Today.AddYears(1), RegistrationInfo = Encrypt.doEncrypt("<Registration />"), SerialNo = "S1" };
			Assert.True(p.InsertData());
			Assert.True(p.ID > 0);
			DataRow row = p.FetchGridData("Pending").Rows.Cast<DataRow>().Single(x => (int)x["ID"] == p.ID);
			// NoClients is shown in the pending grid's NoOfCompanies column as text.
			Assert.Equal("50", row["NoOfCompanies"]);
			var load = new PendingLicence { Connection = p.Connection, ID = p.ID };
			Assert.True(load.FetchData());
			// The stored text decrypts back to the original XML.
			Assert.Equal("<Registration />", Encrypt.doDecrypt(load.RegistrationInfo));
			// A completed request moves from the "Pending" list to the "Completed" list.
			Assert.True(load.MakeComplete());
			Assert.Contains(p.FetchGridData("Completed").Rows.Cast<DataRow>(), x => (int)x["ID"] == p.ID);
			Assert.True(load.DeleteData());
			Assert.Equal(0, RcFx.Count("PendingLicence WHERE ID=@p0", p.ID));
		}
	}

	// These tests start from an unregistered product.
	[Collection("Registration")]
	public class RegistrationTests
	{
		/// <summary>
		/// Each call makes a new Registration object, so every check reads what is stored rather
		/// than state kept from an earlier call.
		/// </summary>
		static Registration Reg() => new Registration { Connection = new SqlConnection(Db.ConnectionString), DatabaseName = "RelateCRM" };
		/// <summary>
		/// Two DELETE statements in one batch: one removes the product's registration row and the
		/// other clears every Registration row.
		/// </summary>
		static void Unregister() => Db.Scalar("DELETE FROM ProductRegistration WHERE ProductName='DRIVE' DELETE FROM Registration");

		[Fact]
		public void RefusesAnUnregisteredProduct()
		{
			Unregister();
			// With no registration rows, FetchData returns false.
			Assert.False(Reg().FetchData());
		}

		[Fact]
		public void LogonStartsOneEncryptedTrialThatTheCheckAccepts()
		{
			Unregister();
			Assert.True(Reg().Logon());
			// The second Logon does not start another trial, so one product row remains.
			Assert.True(Reg().Logon());
			Assert.Equal(1, RcFx.Count("ProductRegistration WHERE ProductName='DRIVE'"));
			string info = Db.Scalar("SELECT RegistrationInfo FROM ProductRegistration").ToString();
			// The stored registration info does not contain the product name in plain text. Once
			// decrypted, it holds the name in its OptionCount element.
			Assert.DoesNotContain("DRIVE", info);
			Assert.Contains("<OptionCount>DRIVE</OptionCount>", Encrypt.doDecrypt(info));
			var r = Reg();
			Assert.True(r.FetchData(), r.ErrorMsg);
			Assert.False(r.RegistrationExpired);
			Assert.False(r.ShowWarningMessage);
			// The trial's renewal date is one year from today and it allows 5 clients.
			Assert.Equal(DateTime.Today.AddYears(1), r.RenewalDate);
			Assert.Equal(5, r.NoClients);
		}

		[Fact]
		public void WarnsAndRefusesOnceTheRenewalDateHasPassed()
		{
			Unregister();
			var w = Reg();
			w.RenewalDate = DateTime.Today.AddDays(-3); w.ShowWarning = "Yes"; w.NoClients = 5;
			// Writes a registration whose renewal date was three days ago, with the warning on.
			Assert.True(w.UpdateData(true, "0000-0000-0000-0000"), w.ErrorMsg);
			var r = Reg();
			Assert.True(r.FetchData(), r.ErrorMsg);
			Assert.True(r.ShowWarningMessage);
			// DaysRemaining counts days to the renewal date, so a date three days past gives -3.
			Assert.Equal(-3, r.DaysRemaining);
			Assert.True(r.RegistrationExpired);
		}

		[Fact]
		public void ALicenceAppliedFromARequestStillNeedsItsActivationKey()
		{
			Unregister();
			var old = Reg();
			old.RenewalDate = DateTime.Today.AddDays(-1); old.FirstLoggedOn = DateTime.Today.AddYears(-1); old.DemoData = "No"; old.ShowWarning = "Yes";
			// A registration that expired yesterday. InsertData is passed false.
			Assert.True(old.InsertData(false), old.ErrorMsg);
			var p = new PendingLicence { Connection = new SqlConnection(Db.ConnectionString), RenewalDate = DateTime.Today.AddYears(1),
				NoClients = 10, NoStaffs = 4, NoUsers = 3, SerialNo = "1234-5678-9012-3456" };
			// Applies the request's figures to the registration for the given serial number.
			Assert.True(p.UpdateData(true, p.SerialNo));
			Assert.Equal(10, RcFx.Num("SELECT NoClients FROM Registration"));
			// The applied request changes NoClients to 10 and leaves DemoData as "No".
			Assert.Equal("No", Db.Scalar("SELECT DemoData FROM Registration"));
			var r = Reg();
			// The result of FetchData is not checked; only the expiry flag it sets is read below.
			r.FetchData();
			Unregister(); // other tests read Registration's module flags
			// The registration still counts as expired, so applying the request alone does not
			// reactivate it.
			Assert.True(r.RegistrationExpired);
		}
	}

	public class EncryptTests
	{
		[Fact]
		public void EncryptedTextDecryptsBackAndHidesThePlainText()
		{
			string secret = "NumberClients=50";
			string cipher = Encrypt.doEncrypt(secret);
			Assert.DoesNotContain("NumberClients", cipher);
			// Encrypting the same text twice gives the same cipher text, so the encryption is
			// deterministic.
			Assert.Equal(cipher, Encrypt.doEncrypt(secret));
			Assert.Equal(secret, Encrypt.doDecrypt(cipher));
			// A valid Base64 string that did not come from doEncrypt makes doDecrypt throw.
			Assert.ThrowsAny<Exception>(() => Encrypt.doDecrypt(Convert.ToBase64String(new byte[16])));
		}
	}
}

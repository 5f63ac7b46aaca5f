/*
 * Integration tests for the purchase, payment, bank and reconciliation classes, run through SQL
 * statements against the database. Each test builds its own suppliers, nominal accounts and
 * documents through Pb and Db. It then drives one class through insert, list, load, update, lock
 * and delete. Results are checked by reading Supplier, NominalAnalysis, Journal, Allocation and
 * WIP columns directly rather than through the class under test. Pb's static constructor fills the
 * shared Token and Settings rows before any Pb member runs. The fixtures Invoice, CreditNote and
 * PaymentFor are shared across test classes so that later tests start from known amounts.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace VelroZo.Tests
{
	// Rows the purchase, payment and bank tests make.
	static class Pb
	{
		/// <summary>
		/// Runs once, before the first use of any Pb member. Tests that touch Token or Settings
		/// only through the classes under test call a Pb member first, such as Pb.Nominal(), so
		/// that these rows exist.
		/// </summary>
		static Pb()
		{
			// Settings and TOKEN are one-row tables: make the row when missing and fill only empty columns. A NULL
			// counter starts at 0, so that parallel first uses of Functions.GetMaxID all increment it.
			Db.Scalar("IF NOT EXISTS (SELECT 1 FROM Token) INSERT INTO Token (LastPaymentTranNo) VALUES (0)");
			// Each listed Token column becomes "c = ISNULL(c, 0)". Existing counters keep their
			// values, and only NULLs are set to 0.
			Db.Scalar("UPDATE Token SET " + string.Join(", ", new[] { "LastPaymentTranNo", "LastPurchaseInvTranNo", "LastPurchaseCrnTranNo",
				"LastPurchaseJrnTranNo", "LastBankTransferTranNo", "LastLinkedOutlayBatchID" }.Select(c => c + " = ISNULL(" + c + ", 0)")));
			// The INSERT only makes the row. The UPDATE that follows fills its other NULL columns,
			// so a Settings row made elsewhere with gaps is completed the same way.
			Db.Scalar("IF NOT EXISTS (SELECT 1 FROM Settings) INSERT INTO Settings (UseCostCentre) VALUES ('No')");
			// @p1 is the new 'SUS' cost centre and fills both SuspenseCCID and CostCentreID. @p0
			// is a fresh nominal account for PurchLedgCont. The nominal and the cost centre are
			// inserted on every run, but the row keeps them only where these columns were NULL.
			Db.Scalar("UPDATE Settings SET UseCostCentre = ISNULL(UseCostCentre, 'No'), PurchLedgCont = ISNULL(PurchLedgCont, @p0), SuspenseCCID = " +
				"ISNULL(SuspenseCCID, @p1), CostCentreID = ISNULL(CostCentreID, @p1), NominalOutlayCont = ISNULL(NominalOutlayCont, 0), CurrencyID = ISNULL(CurrencyID, 0)",
				Nominal(), Db.Insert("INSERT INTO CostCentre (Code, Description) VALUES ('SUS', 'cc')"));
		}
		/// <summary>
		/// A null scalar, as when no row matches, is read as 0.0. This lets balance checks on a
		/// newly made or deleted row compare against 0.
		/// </summary>
		public static double Num(string sql, params object[] a) { return Convert.ToDouble(Db.Scalar(sql, a) ?? 0.0); }
		/// <summary>
		/// Each account starts with Credit and Debit at 0 and uses the same value for Code and
		/// Description. A test can therefore read Cr and Dr after one posting as that posting's
		/// amounts alone.
		/// </summary>
		public static int Nominal() { return Db.Insert("INSERT INTO NominalAnalysis (Code, Description, Credit, Debit, CurrencyID) VALUES (@p0, @p0, 0, 0, 0)", Db.Unique("N")); }
		public static double Cr(int nom) { return Num("SELECT Credit FROM NominalAnalysis WHERE ID = @p0", nom); }
		public static double Dr(int nom) { return Num("SELECT Debit FROM NominalAnalysis WHERE ID = @p0", nom); }
		/// <summary>
		/// Reads the running Supplier.Balance that the purchase classes maintain. In these tests
		/// invoices raise it and credit notes, journals and payments lower it.
		/// </summary>
		public static double Bal(int sup) { return Num("SELECT Balance FROM Supplier WHERE ID = @p0", sup); }
		/// <summary>
		/// AllocAmount of one Journal row, by its ID. Tests pass the Master Control ID of a
		/// document.
		/// </summary>
		public static double Alloc(int id) { return Num("SELECT AllocAmount FROM Journal WHERE ID = @p0", id); }
		public static int Supplier()
		{
			string code = Db.Unique("S");
			// The same unique value is used as the Name row's text and the supplier Code. The
			// supplier starts with a zero balance.
			return Db.Insert("INSERT INTO Supplier (NameID, Code, Balance, CurrencyID) VALUES (@p0, @p1, 0, 0)", Db.Insert("INSERT INTO Name (Name) VALUES (@p0)", code), code);
		}
		/// <summary>
		/// The table and the WHERE text are joined into the SQL as given. Only the values in a are
		/// passed as parameters.
		/// </summary>
		public static int Rows(string table, string where, params object[] a) { return Int("SELECT COUNT(*) FROM " + table + " WHERE " + where, a); }
		public static int J(string where, params object[] a) { return Rows("Journal", where, a); }
		/// <summary>
		/// Convert.ToInt32 turns a null scalar into 0. A lookup that finds no row therefore gives 0
		/// rather than throwing.
		/// </summary>
		public static int Int(string sql, params object[] a) { return Convert.ToInt32(Db.Scalar(sql, a)); }
		public static System.Collections.Generic.IEnumerable<DataRow> R(DataTable t) { return t.Rows.Cast<DataRow>(); }
		/// <summary>
		/// Needs an "ID" column in t. Each ID value is converted to int before it is compared.
		/// </summary>
		public static bool Has(DataTable t, int id) { return R(t).Any(r => Convert.ToInt32(r["ID"]) == id); }
		// Lists through the previous-year filter with the document flagged 'L' for the call, away from other tests' rows.
		public static bool Listed(Func<string, DataTable> fetch, string type, int tranId, int id)
		{
			// Marks every Journal row of that document, not just its header, so the whole document
			// falls under the previous-year filter.
			Db.Scalar("UPDATE Journal SET YearFlag = 'L' WHERE TranType = @p0 AND TranID = @p1", type, tranId);
			bool has = Has(fetch("Previous Year Transactions"), id);
			// Sets the rows back to 'C' whatever flag they had before. A later load, as in the
			// payment test, then sees "C" again.
			Db.Scalar("UPDATE Journal SET YearFlag = 'C' WHERE TranType = @p0 AND TranID = @p1", type, tranId);
			return has;
		}
	}

	/// <summary>
	/// Bank master records, bank transfers and the two bank reconciliation classes. Balances are
	/// checked against BankMaster and NominalAnalysis.
	/// </summary>
	public class BankTests
	{
		[Fact]
		public void BankMaster_AddListLoadUpdateBalanceDelete()
		{
			// Balance starts at 10, so the two UpdateBalance calls below can be traced to a known
			// total.
			var b = new BankMaster { Connection = Db.Open(), BankCode = Db.Unique("B"), BankName = "Main", Balance = 10 };
			Assert.False(b.IsDuplicate());
			Assert.True(b.InsertData(), b.ErrorMsg);
			// IsDuplicate is false before the insert and true after it, while Mode is still at its
			// default. In "Edit" mode with ID set it turns false again, so the record's own row
			// does not count against itself.
			Assert.True(b.IsDuplicate());
			b.ID = Pb.Int("SELECT ID FROM BankMaster WHERE BankCode = @p0", b.BankCode);
			b.Mode = "Edit";
			Assert.False(b.IsDuplicate());
			Assert.True(Pb.Has(b.FetchGridData(), b.ID));
			b.BankName = "Renamed";
			// Starting from 10, UpdateBalance(true, 5) and UpdateBalance(false, 2) leave 13. This
			// shows true adds the amount and false subtracts it.
			Assert.True(b.UpdateData() && b.UpdateBalance(true, b.ID, 5) && b.UpdateBalance(false, b.ID, 2), b.ErrorMsg);
			Assert.Equal(13, Pb.Num("SELECT Balance FROM BankMaster WHERE ID = @p0", b.ID));
			b.Balance = 40;
			// UpdatBalance writes the Balance property as given: 40 replaces the 13 instead of
			// being added to it.
			Assert.True(b.UpdatBalance(), b.ErrorMsg);
			var l = new BankMaster { Connection = Db.Open(), ID = b.ID };
			Assert.True(l.FetchData(), l.ErrorMsg);
			Assert.Equal("Renamed", l.BankName.Trim());
			Assert.Equal(40, Pb.Num("SELECT Balance FROM BankMaster WHERE ID = @p0", b.ID));
			Assert.False(b.IsTransactionExists());
			// Both a new object and one that has already inserted successfully return false once
			// their Connection comes from Db.Down().
			Assert.False(new BankMaster { Connection = Db.Down(), BankCode = Db.Unique("B") }.InsertData());
			var down = new BankMaster { Connection = Db.Open(), BankCode = Db.Unique("B"), BankName = "Down" };
			Assert.True(down.InsertData(), down.ErrorMsg);
			down.Connection = Db.Down();
			Assert.False(down.InsertData());
			Assert.True(b.DeleteBank(), b.ErrorMsg);
			Assert.Equal(0, Pb.Rows("BankMaster", "ID = @p0", b.ID));
		}

		/// <summary>
		/// A bank tied to a client is listed by its BankID. It counts as in use through either a
		/// ClientBankLink row or a ClientTransfers row.
		/// </summary>
		[Fact]
		public void BankMaster_ClientListAndInUseChecks()
		{
			int client = Db.Insert("INSERT INTO Client (Code) VALUES (@p0)", Db.Unique("C"));
			var b = new BankMaster { Connection = Db.Open(), BankCode = Db.Unique("B"), BankName = "Client", ClientID = client };
			Assert.True(b.InsertData(), b.ErrorMsg);
			b.ID = Pb.Int("SELECT ID FROM BankMaster WHERE BankCode = @p0", b.BankCode);
			Db.Insert("INSERT INTO ClientBankLink (ClientID, BankID) VALUES (@p0, @p1)", client, b.ID);
			Assert.Equal(b.ID, Convert.ToInt32(Pb.R(b.FetchGridData()).Single()["BankID"]));
			// The ClientBankLink row alone makes IsTransactionExists true. The link is then
			// deleted, so the second check can only be answered by the ClientTransfers row.
			Assert.True(b.IsTransactionExists());
			Db.Scalar("DELETE FROM ClientBankLink WHERE BankID = @p0", b.ID);
			// The bank appears only as ToBankID, with FromBankID 0. Being the receiving bank of a
			// transfer is enough to count as in use.
			Db.Insert("INSERT INTO ClientTransfers (FromBankID, ToBankID) VALUES (0, @p0)", b.ID);
			Assert.True(b.IsTransactionExists());
		}

		[Fact]
		public void BankTransfer_InsertLoadUpdateDeleteMovesBalances()
		{
			int from = Pb.Nominal(), to = Pb.Nominal();
			var t = new BankTransfer { Connection = Db.Open(), TranDate = new DateTime(2024, 3, 1), RefNo = "TR1",
				FromBankAccountID = from, ToBankAccountID = to, Amount = 500, ConvAmount = 500 };
			Assert.True(t.InsertData(), t.ErrorMsg);
			// A transfer is written as two Journal rows under its TranID, one for each bank
			// account.
			Assert.Equal(2, Pb.J("TranID = @p0 AND TranType = 'Bank Transfer'", t.TranID));
			Assert.True(Pb.Has(t.FetchGridData("Current Year Transactions"), t.ID));
			var l = new BankTransfer { Connection = Db.Open(), ID = t.ID };
			Assert.True(l.FetchData(), l.ErrorMsg);
			Assert.Equal(new[] { from, to, 500 }, new[] { l.FromBankAccountID, l.ToBankAccountID, (int)l.Amount });
			l.Amount = 650;
			Assert.True(l.UpdateData(), l.ErrorMsg);
			// After editing from 500 to 650, the from-account shows credit 650 and the to-account
			// debit 650. The update replaces the first posting rather than adding to it, which
			// would give 1150.
			Assert.Equal(new[] { 650.0, 0, 0, 650 }, new[] { Pb.Cr(from), Pb.Dr(from), Pb.Cr(to), Pb.Dr(to) });
			Assert.True(l.SetLock(), l.ErrorMsg);
			// While l holds the lock, a second object on the same ID with UserID 2 is refused.
			Assert.False(new BankTransfer { Connection = Db.Open(), ID = t.ID, UserID = 2 }.SetLock());
			Assert.True(l.ReleaseLock());
			Assert.True(l.DeleteData(), l.ErrorMsg);
			// Delete takes both postings back to zero and removes both Journal rows.
			Assert.Equal(0, Pb.Cr(from) + Pb.Dr(to));
			Assert.Equal(0, Pb.J("TranID = @p0 AND TranType = 'Bank Transfer'", t.TranID));
		}

		[Fact]
		public void BankTransfer_FuturePeriodLeavesBalancesAlone()
		{
			int from = Pb.Nominal(), to = Pb.Nominal();
			// With PeriodNo 9999 the insert succeeds, yet neither nominal account moves. The
			// balance check right after expects 0 + 0.
			var t = new BankTransfer { Connection = Db.Open(), TranDate = DateTime.Today, PeriodNo = 9999, FromBankAccountID = from, ToBankAccountID = to, Amount = 70 };
			Assert.True(t.InsertData(), t.ErrorMsg);
			Assert.Equal(0, Pb.Cr(from) + Pb.Dr(to));
			// An ID of -1 finds no transfer, and FetchData reports false instead of throwing.
			Assert.False(new BankTransfer { Connection = Db.Open(), ID = -1 }.FetchData());
		}

		[Fact]
		public void BankTransfer_WithoutADateListsAndLoads_AndAServerDownGivesFalse()
		{
			int from = Pb.Nominal(), to = Pb.Nominal();
			// TranDate is left at its default of DateTime.MinValue. The document must still
			// insert, list and load.
			var t = new BankTransfer { Connection = Db.Open(), PeriodNo = 9999, FromBankAccountID = from, ToBankAccountID = to, Amount = 70 };
			Assert.True(t.InsertData(), t.ErrorMsg);
			Assert.True(Pb.Listed(t.FetchGridData, "Bank Transfer", t.TranID, t.ID));
			var l = new BankTransfer { Connection = Db.Open(), ID = t.ID };
			Assert.True(l.FetchData(), l.ErrorMsg);
			Assert.Equal(DateTime.MinValue, l.TranDate);
			Assert.False(new BankTransfer { Connection = Db.Down(), FromBankAccountID = from, ToBankAccountID = to, Amount = 5 }.InsertData());
			t.Connection = Db.Down();
			// With ||, this assertion holds only if every call returns false, because a true
			// InsertData would stop evaluation and fail the check.
			Assert.False(t.InsertData() || t.UpdateData());
		}

		[Fact]
		public void BankReconciliation_ListBalanceMarkAndLock()
		{
			int bank = Pb.Nominal();
			var day = new DateTime(2024, 4, 30);
			var t = new BankTransfer { Connection = Db.Open(), TranDate = new DateTime(2024, 4, 2), FromBankAccountID = Pb.Nominal(),
				ToBankAccountID = bank, Amount = 300, ConvAmount = 300 };
			Assert.True(t.InsertData(), t.ErrorMsg);
			var r = new BankReconcilliation { Connection = Db.Open() };
			// Takes the single Bank Transfer row in the unreconciled list up to the day. That
			// row's ID is the To leg used for marking below.
			var row = Pb.R(r.FetchGridData(bank, day, "Unreconciled", false)).Single(x => (string)x["TranType"] == "Bank Transfer");
			// FetchGridData also sets NominalAccBalance. Here that is the 300 debit, matching
			// GetNominalBalance for the same account and day.
			Assert.Equal(300, r.NominalAccBalance);
			Assert.Equal(300, r.GetNominalBalance(bank, day, true, false));
			// Listing up to the day before the transfer date returns no rows even with "All". The
			// filter is by date as well as by state.
			Assert.Empty(r.FetchGridData(bank, new DateTime(2024, 4, 1), "All", false).Rows);
			int toLeg = Convert.ToInt32(row["ID"]);
			// Marking the To leg "Yes" writes Reconciled on that Journal row. The transfer then
			// drops out of the unreconciled list.
			Assert.True(r.UpdateData("Bank Transfer", "To", toLeg, t.TranID, "", "Yes", day), r.ErrorMsg);
			Assert.Equal("Yes", Db.Scalar("SELECT Reconciled FROM Journal WHERE ID = @p0", toLeg));
			Assert.Empty(r.FetchGridData(bank, day, "Unreconciled", false).Rows);
			// A pool of two connections is enough for repeated fetches as long as each one opened is closed.
			var small = new BankReconcilliation { Connection = new System.Data.SqlClient.SqlConnection(Db.ConnectionString + ";Max Pool Size=2;Connect Timeout=2") };
			// Three fetches through a pool of two with a 2-second connect timeout. A connection
			// left open by each fetch would make the third wait and fail.
			for (int i = 0; i < 3; i++)
				Assert.Empty(small.FetchGridData(bank, day, "Unreconciled", false).Rows);
			// both reconciliations take the one 'BT' lock
			Assert.True(r.SetLock(), r.ErrorMsg);
			// UserID 2 differs from r's user, so the client reconciliation is refused while r
			// holds the lock. It succeeds once r releases it.
			var c = new ClientBankReconciliation { Connection = Db.Open(), UserID = 2 };
			Assert.False(c.SetLock());
			Assert.True(r.ReleaseLock() && c.SetLock() && c.ReleaseLock(), c.ErrorMsg);
		}

		[Fact]
		public void ClientBankReconciliation_ListBalanceAndMark()
		{
			// A client bank's reconciliation draws on ClientReceipt and ClientPayments rows. Here
			// it is checked with a 500 receipt and a 200 payment on one day.
			int client = Db.Insert("INSERT INTO Client (Code) VALUES (@p0)", Db.Unique("C"));
			int bank = Db.Insert("INSERT INTO BankMaster (BankCode, BankName, Balance) VALUES (@p0, @p0, 0)", Db.Unique("B"));
			var day = new DateTime(2024, 6, 10);
			int rec = Db.Insert("INSERT INTO ClientReceipt (TranDate, ClientID, BankID, RefNo, Amount) VALUES (@p0, @p1, @p2, 'R9', 500)", day, client, bank);
			Db.Insert("INSERT INTO ClientPayments (TranDate, ClientID, BankID, RefNo, Amount) VALUES (@p0, @p1, @p2, 'P9', 200)", day, client, bank);
			var c = new ClientBankReconciliation { Connection = Db.Open() };
			Assert.Equal(2, c.FetchGridData(client, bank, day, "Unreconciled").Rows.Count);
			// The balance is 500 received less 200 paid, which is 300.
			Assert.Equal(300, c.NominalAccBalance);
			Assert.Equal(300, c.GetNominalBalance(client, bank, day));
			// Marks only the receipt, so one row, the 200 payment, stays unreconciled. The
			// reconciled listing returns just the receipt.
			Assert.True(c.UpdateData("Receipt", "", rec, 0, "R9", "Yes", day), c.ErrorMsg);
			Assert.Single(c.FetchGridData(client, bank, day, "Unreconciled").Rows);
			Assert.Equal(rec, Convert.ToInt32(Pb.R(c.FetchGridDataNew(client, bank, day, "Reconciled")).Single()["ID"]));
		}

		[Fact]
		public void Reconciliation_UpdateErrorsReachErrorMsg()
		{
			var r = new BankReconcilliation { Connection = Db.Open() };
			// On a working connection, UpdateData with ID 0 and TranID -1 returns true.
			Assert.True(r.UpdateData("Payment", "", 0, -1, "none", "No", DateTime.MinValue), r.ErrorMsg);
			r.Connection = Db.Down();
			// The same call on a Db.Down() connection returns false and leaves a message in
			// ErrorMsg. A new object returns false as well.
			Assert.False(r.UpdateData("Payment", "", 0, -1, "none", "No", DateTime.MinValue));
			Assert.False(string.IsNullOrEmpty(r.ErrorMsg));
			Assert.False(new BankReconcilliation { Connection = Db.Down() }.UpdateData("Payment", "", 0, -1, "none", "No", DateTime.MinValue));
			// On the Db.Master() connection, the listing returns null and its error text mentions
			// "journal". GetNominalBalance then gives 0 instead of throwing.
			r.Connection = Db.Master();
			Assert.Null(r.FetchGridData(1, DateTime.Today, "All", false));
			Assert.Contains("journal", r.ErrorMsg.ToLower());
			Assert.Equal(0, r.GetNominalBalance(1, DateTime.Today, true, false));
			var c = new ClientBankReconciliation { Connection = Db.Open() };
			// "Other" is not one of the types the client reconciliation handles, and UpdateData
			// returns false with a message.
			Assert.False(c.UpdateData("Other", "", 1, 0, "X", "Yes", DateTime.Today));
			Assert.False(string.IsNullOrEmpty(c.ErrorMsg));
		}
	}

	/// <summary>
	/// Accruals and prepayments post between NominalID1 and NominalID2. The row count and direction
	/// depend on TranType and PracticeYrEnd.
	/// </summary>
	public class AccrualTests
	{
		/// <summary>
		/// Builds and inserts a 100 document between two new nominal accounts. The TranID comes
		/// from GetTranID and must be positive before InsertData runs.
		/// </summary>
		static AccrualPrepayment New(string type, bool yearEnd)
		{
			var a = new AccrualPrepayment { Connection = Db.Open(), TranType = type, PracticeYrEnd = yearEnd, DocNO = Db.Unique("A"),
				TranDate = new DateTime(2024, 5, 31), NominalID1 = Pb.Nominal(), NominalID2 = Pb.Nominal(), Amount = 100, LastChangedBy = 1 };
			// TranID has to be taken before the insert. The next assertion checks that GetTranID
			// then moves on by one.
			a.TranID = a.GetTranID();
			Assert.True(a.TranID > 0 && a.InsertData(), a.ErrorMsg);
			return a;
		}

		[Fact]
		public void Accrual_InsertReportsAServerItCannotReach()
		{
			var a = New("Accrual", false);
			a.Connection = Db.Down();
			Assert.False(a.InsertData());
			var b = new AccrualPrepayment { Connection = Db.Down(), TranType = "Accrual", DocNO = Db.Unique("A"), TranDate = new DateTime(2024, 5, 31), Amount = 100 };
			Assert.False(b.InsertData());
		}

		[Fact]
		public void Accrual_InsertListLoadUpdateDelete()
		{
			var a = New("Accrual", false);
			// A non-year-end accrual writes four Journal rows: the posting and its next-day
			// reversal, each with two sides.
			Assert.Equal(4, Pb.J("TranType = 'Accrual' AND TranID = @p0", a.TranID));
			Assert.Equal(a.TranID + 1, a.GetTranID());
			// the expense (NominalID2) is debited, then reversed the next day
			Assert.Equal(new[] { 100.0, 100 }, new[] { Pb.Dr(a.NominalID2), Pb.Cr(a.NominalID2) });
			// Picks the grid row by TranID and TranType, because the grid lists every accrual, not
			// only this one.
			var row = Pb.R(a.FetchGridData("Current Year Transactions")).Single(r => Convert.ToInt32(r["TranID"]) == a.TranID && (string)r["TranType"] == "Accrual");
			// the grid row gives ID, TranID and TranType; loading keeps the last two for the lock, update and delete
			var l = new AccrualPrepayment { Connection = Db.Open(), ID = Convert.ToInt32(row["ID"]), TranID = a.TranID, TranType = "Accrual", LastChangedBy = 1 };
			Assert.True(l.FetchData(), l.ErrorMsg);
			Assert.Equal(new[] { 100, a.NominalID1, a.TranID }, new[] { (int)l.Amount, l.NominalID1, l.TranID });
			Assert.True(l.SetLock() && l.ReleaseLock(), l.ErrorMsg);
			l.Amount = 40;
			Assert.True(l.UpdateData(), l.ErrorMsg);
			// After the edit from 100 to 40, the expense account shows debit 40 and NominalID1
			// credit 40. The edit replaces the earlier amounts.
			Assert.Equal(new[] { 40.0, 40 }, new[] { Pb.Dr(a.NominalID2), Pb.Cr(a.NominalID1) });
			Assert.True(l.DeleteData(), l.ErrorMsg);
			Assert.Equal(0, Pb.J("TranType = 'Accrual' AND TranID = @p0", a.TranID));
			Assert.Equal(0, Pb.Dr(a.NominalID2) + Pb.Cr(a.NominalID1));
		}

		[Fact]
		public void Prepayment_YearEndWritesTwoRowsAndDeleteNeedsType()
		{
			var a = New("Prepayment", true);
			// At year end a prepayment is two rows only, with no reversal. NominalID2 is credited
			// 100 and NominalID1 debited 100, the opposite sides from the accrual.
			Assert.Equal(2, Pb.J("TranType = 'Prepayment' AND TranID = @p0", a.TranID));
			Assert.Equal(new[] { 100.0, 100 }, new[] { Pb.Cr(a.NominalID2), Pb.Dr(a.NominalID1) });
			var bad = new AccrualPrepayment { Connection = Db.Open(), TranID = a.TranID };
			// Without TranType, DeleteData refuses, and ErrorType marks the refusal as
			// "Validation" rather than a database error.
			Assert.False(bad.DeleteData());
			Assert.Equal("Validation", bad.ErrorType);
		}
	}

	/// <summary>
	/// Purchase invoices, credit notes and journals. Each is posted as header plus split rows, and
	/// results are checked on the supplier balance, control and analysis nominals, and allocations.
	/// </summary>
	public class PurchaseDocumentTests
	{
		/// <summary>
		/// All purchase documents here share this transaction date. The allocation tests also use
		/// it as the invoice date.
		/// </summary>
		static readonly DateTime Day = new DateTime(2024, 2, 1);

		// An invoice of 100 + 20 VAT posted as the purchase screen does: header, one split, commit.
		internal static PurchaseInvoice Invoice(int sup, out int ctl, out int an, out int vat)
		{
			// Three new accounts for the control, analysis and VAT sides. Their zero starting
			// balances make the later checks exact: control credit 120, analysis debit 100, VAT
			// debit 20.
			ctl = Pb.Nominal(); an = Pb.Nominal(); vat = Pb.Nominal();
			var p = new PurchaseInvoice { Connection = Db.Open(), InvoiceNo = Db.Unique("PI"), TranDate = Day, PeriodNo = 2,
				SupplierID = sup, NominalID = ctl, NetAmount = 100, VATAmount = 20, GrossAmount = 120, CurrencyFactor = 1, RelateUser = true };
			// The whole chain runs inside the object's transaction. If a step fails, && stops
			// there and the assertion shows that object's ErrorMsg.
			Assert.True(p.BeginTransaction() && p.InsertData() && p.InsertNomAnalSplitData(100, 20, 1, "S", 20, an, 0, vat, "split", "No", "C"), p.ErrorMsg);
			p.CommitTransaction();
			return p;
		}

		internal static PurchaseCreditNote CreditNote(int sup, double net, out int ctl)
		{
			ctl = Pb.Nominal();
			var c = new PurchaseCreditNote { Connection = Db.Open(), CreditNoteNo = Db.Unique("CN"), TranDate = Day, PeriodNo = 2,
				SupplierID = sup, NominalID = ctl, NetAmount = net, GrossAmount = net, CurrencyFactor = 1, RelateUser = true };
			Assert.True(c.BeginTransaction() && c.InsertData() && c.InsertNomAnalSplitData(net, 0, 0, "Z", 0, Pb.Nominal(), 0, Pb.Nominal(), "cn", "No", "C"), c.ErrorMsg);
			c.CommitTransaction();
			return c;
		}

		[Fact]
		public void PurchaseInvoice_InsertListLoadUpdateDelete()
		{
			int sup = Pb.Supplier(), ctl, an, vat;
			var p = Invoice(sup, out ctl, out an, out vat);
			// One invoice of 100 + 20 VAT gives supplier balance 120, control credit 120, analysis
			// debit 100 and VAT debit 20.
			Assert.Equal(new[] { 120.0, 120, 100, 20 }, new[] { Pb.Bal(sup), Pb.Cr(ctl), Pb.Dr(an), Pb.Dr(vat) });
			Assert.True(p.IsPurchaseInvoiceDuplicate("Add", p.InvoiceNo));
			// In "Add" mode the invoice's own number counts as a duplicate; in "Edit" mode it does
			// not.
			Assert.False(p.IsPurchaseInvoiceDuplicate("Edit", p.InvoiceNo));
			Assert.True(Pb.Listed(p.FetchGridData, "Purchase Invoice", p.TranID, p.ID));
			var l = new PurchaseInvoice { Connection = Db.Open(), ID = p.ID, RelateUser = true };
			Assert.True(l.FetchData(), l.ErrorMsg);
			Assert.Equal(new object[] { p.TranID, sup, 120.0 }, new object[] { l.TranID, l.SupplierID, l.GrossAmount });
			// The one split inserted by Invoice loads as one analysis row.
			Assert.Single(l.FetchNominalAnalysisData().Rows);
			// an edit: header and the split posted again at 200 + 40
			l.NetAmount = 200; l.VATAmount = 40; l.GrossAmount = 240; l.CurrencyFactor = 1;
			Assert.True(l.BeginTransaction() && l.UpdateData() && l.InsertNomAnalSplitData(200, 40, 1, "S", 20, an, 0, vat, "split", "No", "C"), l.ErrorMsg);
			l.CommitTransaction();
			// The edit replaces the first posting. The four figures move to 240, 240, 200 and 40,
			// not 360, 360, 300 and 60.
			Assert.Equal(new[] { 240.0, 240, 200, 40 }, new[] { Pb.Bal(sup), Pb.Cr(ctl), Pb.Dr(an), Pb.Dr(vat) });
			l.RefNo = "HDR";
			Assert.True(l.UpdateHeaderData(), l.ErrorMsg);
			// UpdateHeaderData writes RefNo to all four Journal rows of the invoice and leaves the
			// posted amounts at 240.
			Assert.Equal(4, Pb.J("TranID = @p0 AND TranType = 'Purchase Invoice' AND RefNo = 'HDR'", p.TranID));
			Assert.Equal(240, Pb.Cr(ctl));
			// VatDate is written on the Master Control row, p.ID, and GetVATDate finds it by
			// TranID.
			Db.Scalar("UPDATE Journal SET VatDate = @p1 WHERE ID = @p0", p.ID, new DateTime(2024, 3, 31));
			Assert.Equal(new DateTime(2024, 3, 31), l.GetVATDate(p.TranID));
			Assert.True(l.DeleteData(), l.ErrorMsg);
			Assert.Equal(0, Pb.J("TranID = @p0 AND TranType = 'Purchase Invoice'", p.TranID));
			// Delete removes every Journal row of the invoice and takes the supplier and all three
			// nominals back to 0.
			Assert.Equal(0, Pb.Bal(sup) + Pb.Cr(ctl) + Pb.Dr(an) + Pb.Dr(vat));
		}

		[Fact]
		public void PurchaseCreditNote_InsertAllocateUpdateDelete()
		{
			int sup = Pb.Supplier(), ctl, an, vat, cctl;
			var inv = Invoice(sup, out ctl, out an, out vat);
			var c = CreditNote(sup, 50, out cctl);
			// The 50 credit note takes the supplier from 120 to 70 and debits its control account
			// 50.
			Assert.Equal(new[] { 70.0, 50 }, new[] { Pb.Bal(sup), Pb.Dr(cctl) });
			Assert.True(c.IsPurchaseCreditNoteDuplicate("Add", c.CreditNoteNo));
			Assert.True(Pb.Listed(c.FetchGridData, "Purchase Credit Note", c.TranID, c.ID));
			Assert.True(Pb.Has(c.FetchInvoiceData(sup), inv.ID));
			Assert.True(c.InsertAllocation(inv.ID, 50, -1), c.ErrorMsg);
			// Allocating 50 of the note to the invoice records 50 on both Master rows and writes
			// one Allocation row, with the note as AdjID and the invoice as DocID.
			Assert.Equal(new[] { 50.0, 50 }, new[] { Pb.Alloc(inv.ID), Pb.Alloc(c.ID) });
			Assert.Equal(1, Pb.Rows("Allocation", "AdjID = @p0 AND DocID = @p1", c.ID, inv.ID));
			var l = new PurchaseCreditNote { Connection = Db.Open(), ID = c.ID, RelateUser = true };
			Assert.True(l.FetchData(), l.ErrorMsg);
			Assert.Equal(50, l.GrossAmount);
			// an edit to 60 takes back the allocation
			l.NetAmount = 60; l.GrossAmount = 60;
			Assert.True(l.BeginTransaction() && l.UpdateData() && l.InsertNomAnalSplitData(60, 0, 0, "Z", 0, an, 0, vat, "cn", "No", "C"), l.ErrorMsg);
			l.CommitTransaction();
			// The edit to 60 clears the invoice's allocated 50 and its Allocation row. It sets the
			// supplier to 120 - 60 = 60 and the control debit to 60.
			Assert.Equal(new[] { 0.0, 0, 60, 60 }, new[] { Pb.Alloc(inv.ID), Pb.Rows("Allocation", "AdjID = @p0", c.ID), Pb.Bal(sup), Pb.Dr(cctl) });
			l.RefNo = "HDR";
			Assert.True(l.UpdateHeaderData(), l.ErrorMsg);
			Assert.Equal(60, Pb.Bal(sup));
			Assert.True(l.DeleteData(), l.ErrorMsg);
			// Deleting the note brings the supplier back to the invoice's 120 and removes the
			// note's Journal rows.
			Assert.Equal(new[] { 120.0, 0 }, new[] { Pb.Bal(sup), Pb.J("TranID = @p0 AND TranType = 'Purchase Credit Note'", c.TranID) });
			// the same object writes again after a delete: the delete ended its transaction
			Assert.True(l.InsertData(), l.ErrorMsg);
		}

		[Fact]
		public void PurchaseJournal_InsertAllocateReverseUpdateDelete()
		{
			// jctl is the journal's own control account. A "Credit" journal debits it and lowers
			// the supplier balance.
			int sup = Pb.Supplier(), ctl, an, vat, jctl = Pb.Nominal();
			var inv = Invoice(sup, out ctl, out an, out vat);
			var j = new PurchaseJournal { Connection = Db.Open(), JournalNo = Db.Unique("PJ"), TranDate = Day, JournalType = "Credit",
				SupplierID = sup, NominalID = jctl, NetAmount = 30, GrossAmount = 30, CurrencyFactor = 1 };
			Assert.True(j.BeginTransaction() && j.InsertData() && j.InsertNomAnalSplitData(30, 0, 0, "Z", 0, an, 0, vat, "pj", "C"), j.ErrorMsg);
			j.CommitTransaction();
			// A 30 credit journal takes the supplier from 120 to 90 and debits jctl 30.
			Assert.Equal(new[] { 90.0, 30 }, new[] { Pb.Bal(sup), Pb.Dr(jctl) });
			Assert.True(Pb.Listed(j.FetchGridData, "Purchase Journal", j.TranID, j.ID));
			Assert.True(Pb.Has(j.FetchInvoiceData(sup), inv.ID));
			Assert.True(j.InsertAllocation(inv.ID, 30, -1), j.ErrorMsg);
			Assert.Equal(30, Pb.Alloc(inv.ID));
			var l = new PurchaseJournal { Connection = Db.Open(), ID = j.ID };
			Assert.True(l.FetchData(), l.ErrorMsg);
			Assert.Equal("Credit", l.JournalType);
			Assert.Single(l.FetchNominalAnalysisData().Rows);
			// ReverseAllocation takes the 30 allocated to the invoice back to 0 before the edit.
			Assert.True(l.ReverseAllocation(), l.ErrorMsg);
			Assert.Equal(0, Pb.Alloc(inv.ID));
			l.NetAmount = 25; l.GrossAmount = 25;
			Assert.True(l.BeginTransaction() && l.UpdateData() && l.InsertNomAnalSplitData(25, 0, 0, "Z", 0, an, 0, vat, "pj", "C"), l.ErrorMsg);
			l.CommitTransaction();
			// After the edit to 25 the supplier is 120 - 25 = 95 and jctl shows 25. The edit
			// replaces the earlier 30.
			Assert.Equal(new[] { 95.0, 25 }, new[] { Pb.Bal(sup), Pb.Dr(jctl) });
			l.RefNo = "HDR";
			Assert.True(l.UpdateHeaderData(), l.ErrorMsg);
			Assert.Equal(25, Pb.Dr(jctl));
			Assert.True(l.DeleteData(), l.ErrorMsg);
			// Delete returns the supplier to 120 and jctl to 0. The same object can then insert
			// again.
			Assert.Equal(new[] { 120.0, 0 }, new[] { Pb.Bal(sup), Pb.Dr(jctl) });
			Assert.True(l.InsertData(), l.ErrorMsg);
		}

		[Fact]
		public void PurchaseJournal_UpdateWithoutCallerTransactionTakesBackAllocation()
		{
			int sup = Pb.Supplier(), ctl, an, vat, jctl = Pb.Nominal();
			var inv = Invoice(sup, out ctl, out an, out vat);
			var j = new PurchaseJournal { Connection = Db.Open(), JournalNo = Db.Unique("PJ"), TranDate = Day, JournalType = "Credit",
				SupplierID = sup, NominalID = jctl, NetAmount = 30, GrossAmount = 30, CurrencyFactor = 1 };
			Assert.True(j.BeginTransaction() && j.InsertData() && j.InsertNomAnalSplitData(30, 0, 0, "Z", 0, an, 0, vat, "pj", "C"), j.ErrorMsg);
			j.CommitTransaction();
			Assert.True(j.InsertAllocation(inv.ID, 30, -1), j.ErrorMsg);
			j.NetAmount = 25; j.GrossAmount = 25;
			// UpdateData is called without BeginTransaction and with no new split. It still clears
			// the allocation, and sets the supplier to 95 and jctl to 25.
			Assert.True(j.UpdateData(), j.ErrorMsg);
			Assert.Equal(new[] { 0.0, 95, 25 }, new[] { Pb.Alloc(inv.ID), Pb.Bal(sup), Pb.Dr(jctl) });
		}

		[Fact]
		public void PurchaseJournal_RecalculateConvertedAmountRowByRow()
		{
			int sup = Pb.Supplier(), vat = Pb.Nominal();
			var j = new PurchaseJournal { Connection = Db.Open(), JournalNo = Db.Unique("PJ"), TranDate = Day, JournalType = "Credit",
				SupplierID = sup, NominalID = Pb.Nominal(), NetAmount = 7.33, GrossAmount = 7.33, CurrencyFactor = 1 };
			// splits of 4.00 and 3.33, converted at 1.5: 6.00 and 5.00, 11.00 in all
			Assert.True(j.BeginTransaction() && j.InsertData() && j.InsertNomAnalSplitData(4, 0, 0, "Z", 0, Pb.Nominal(), 0, vat, "a", "C")
				&& j.InsertNomAnalSplitData(3.33, 0, 0, "Z", 0, Pb.Nominal(), 0, vat, "b", "C"), j.ErrorMsg);
			j.CommitTransaction();
			// The factor changes only after commit. RecalculateConvertedAmount must re-derive the
			// converted columns of the rows already written.
			j.CurrencyFactor = 1.5;
			j.RecalculateConvertedAmount();
			string analysis = "FROM Journal WHERE TranID = @p0 AND TranType = 'Purchase Journal' AND TranSubType = 'Analysis'";
			// Each split is rounded on its own: 4 × 1.5 = 6.00 and 3.33 × 1.5 = 4.995, which
			// becomes 5.00. The 11.0 sum holds only with that rounding, and the header's 11
			// matches it.
			Assert.Equal(new[] { 11.0, 11, 7.33 }, new[] { Pb.Num("SELECT ConvNetAmount FROM Journal WHERE ID = @p0", j.ID),
				Pb.Num("SELECT SUM(ConvNetAmount) " + analysis, j.TranID), Pb.Num("SELECT SUM(ConvGrossAmount1) " + analysis, j.TranID) });
		}
	}

	/// <summary>
	/// Recurring purchase invoices and payments: templates in RecurringJournal that
	/// GenerateRecurringInvoice and GenerateRecurringPayment post as ordinary documents.
	/// </summary>
	public class RecurringTests
	{
		[Fact]
		public void RecurringPurchaseInvoice_TemplateGenerateUpdateDelete()
		{
			int sup = Pb.Supplier(), ctl = Pb.Nominal(), an = Pb.Nominal(), vat = Pb.Nominal();
			string stem = Db.Unique("RI");
			// The template has no TranDate. FirstEntryDate is set instead, and the generate calls
			// supply the posting dates.
			var r = new RecurringPurchaseInvoice { Connection = Db.Open(), InvoiceNo = stem, SupplierID = sup, NominalID = ctl, NetAmount = 100,
				VATAmount = 20, GrossAmount = 120, FirstEntryDate = new DateTime(2024, 1, 1),
				CurrencyFactor = 1 };
			// Job ID, with ClientID 0 and zero WIP, so the job's WIP after generation comes only
			// from this template's outlay.
			int job = Db.Insert("INSERT INTO Job (ClientID, Code, WIPBalance) VALUES (0, @p0, 0)", Db.Unique("J"));
			// of the 60 and 40 splits only the 40 is an outlay recharged to the job
			Assert.True(r.BeginTransaction() && r.InsertData() && r.InsertNomAnalSplitData(60, 12, 1, "S", 20, an, 0, vat, "n", "No", "rent")
				&& r.InsertNomAnalSplitData(40, 8, 1, "S", 20, an, 0, vat, "o", "Yes", "rent") && r.InsertLinkOutlayData(0, job, 0, 0, 0, 0, 40, 40, "o", 0), r.ErrorMsg);
			r.CommitTransaction();
			var g = new RecurringPurchaseInvoice { Connection = Db.Open(), CurrencyFactor = 1 };
			// Two generations from the template, with entry numbers 2 and 3. g is a separate
			// object from r and reads the template by r.ID alone.
			Assert.True(g.GenerateRecurringInvoice(r.ID, new DateTime(2024, 2, 1), 2), g.ErrorMsg);
			Assert.True(g.GenerateRecurringInvoice(r.ID, new DateTime(2024, 3, 1), 3), g.ErrorMsg);
			// the second posting is numbered stem + 2
			Assert.Equal(1, Pb.J("DocNo = @p0 AND TranType = 'Purchase Invoice' AND TranSubType = 'Master Control' AND Credit = 120", stem + "2"));
			// Two postings of the 120 template give supplier balance 240 and analysis debit 2 ×
			// (60 + 40) = 200. EntriesPosted is 2 and job WIP is 2 × 40 = 80, from the one linked
			// outlay.
			Assert.Equal(new[] { 240.0, 200, 2, 80 }, new[] { Pb.Bal(sup), Pb.Dr(an), Pb.Num("SELECT EntriesPosted FROM RecurringJournal WHERE ID = @p0", r.ID),
				Pb.Num("SELECT WIPBalance FROM Job WHERE ID = @p0", job) });
			var l = new RecurringPurchaseInvoice { Connection = Db.Open(), ID = r.ID };
			Assert.True(l.FetchData(), l.ErrorMsg);
			Assert.Equal(2, l.FetchNominalAnalysisData().Rows.Count);
			Assert.True(l.SetLock() && l.ReleaseLock(), l.ErrorMsg);
			l.RefNo = "HDR";
			Assert.True(l.UpdateHeaderData(), l.ErrorMsg);
			Assert.Equal("HDR", Db.Scalar("SELECT RefNo FROM RecurringJournal WHERE ID = @p0", r.ID));
			Assert.True(l.DeleteData(), l.ErrorMsg);
			// Delete removes the template's RecurringJournal rows, found by the TranID that
			// FetchData loaded.
			Assert.Equal(0, Pb.Rows("RecurringJournal", "TranID = @p0 AND TranType = 'Purchase Invoice'", l.TranID));
		}

		[Fact]
		public void RecurringGenerate_MissingTemplateRollsBackAndObjectStillWrites()
		{
			var g = new RecurringPurchaseInvoice { Connection = Db.Open(), CurrencyFactor = 1 };
			// A missing template makes generation fail. The connection is closed again afterwards,
			// so the object can be reused.
			Assert.False(g.GenerateRecurringInvoice(-1, DateTime.Today, 1));
			Assert.Equal(ConnectionState.Closed, g.Connection.State);
			var p = new RecurringPayment { Connection = Db.Open() };
			Assert.False(p.GenerateRecurringPayment(-1, DateTime.Today, 1));
			Assert.Equal(ConnectionState.Closed, p.Connection.State);
			// then, on a server that does not answer, each call that opens its own transaction gives false
			p.Connection = Db.Down();
			// These calls are chained with ||, so the assertion needs every one to return false. A
			// single true would stop the chain and fail it.
			Assert.False(p.GenerateRecurringPayment(-1, DateTime.Today, 1) || p.InsertNomAnalSplitData(10, 0, 0, "Z", 0, 1, 0, 1, "n", "No", "h")
				|| p.UpdateHeaderDataForNetVatDifferences(1) || p.InsertLinkOutlayData(0, 0, 0, 0, 0, 0, 10, 10, 0, "n") || p.UpdateData()
				|| p.UpdateHeaderData() || p.UpdateLinkOutlayNotes(1, "n") || p.InsertData() || p.DeleteData());
			// The linked outlay listing returns null, not an empty table, on the Db.Down()
			// connection.
			Assert.Null(p.FetchLinkedOutlayData(1));
			g.InvoiceNo = Db.Unique("RI"); g.SupplierID = Pb.Supplier(); g.FirstEntryDate = DateTime.Today;
			// The same g that failed to generate earlier can still insert a template once its own
			// fields are set.
			Assert.True(g.InsertData(), g.ErrorMsg);
		}

		[Fact]
		public void RecurringLinkedOutlay_GrossCarriesTheMarkup()
		{
			Pb.Nominal(); // Pb readies the Token row that the outlay batch number comes from
			// Each object gets its ID from JobTests.NewRef. Its RecurringWIP row is then found by
			// LinkedOutlayRefID equal to that ID.
			var p = new RecurringPayment { Connection = Db.Open(), ID = JobTests.NewRef() };
			var r = new RecurringPurchaseInvoice { Connection = Db.Open(), ID = JobTests.NewRef() };
			// cost 100 at 15 percent is 115, with no VAT
			Assert.True(p.InsertLinkOutlayData(0, 0, 0, 0, 0, 0, 100, 100, 15, "p") && r.InsertLinkOutlayData(0, 0, 0, 0, 0, 0, 100, 100, "r", 15), p.ErrorMsg + r.ErrorMsg);
			foreach (int id in new[] { p.ID, r.ID })
				Assert.Equal(new[] { 115.0, 115, 100 }, new[] { "NetAmount", "GrossAmount", "CostGrossAmount" }.Select(c => Pb.Num("SELECT " + c + " FROM RecurringWIP WHERE LinkedOutlayRefID = @p0", id)));
		}

		// A payment template to the supplier, generated once; returns the payment's Master Control ID.
		internal static int PaymentFor(int sup, int bank, double amount, string auto)
		{
			// NominalID is the bank account the payment is drawn on. AutoAllocate "Yes" or "No"
			// decides whether generation allocates against the supplier's open invoices.
			var r = new RecurringPayment { Connection = Db.Open(), RefNo = Db.Unique("RP"), SupplierID = sup, NominalID = bank, NetAmount = amount,
				GrossAmount = amount, AutoAllocate = auto, FirstEntryDate = new DateTime(2024, 1, 1) };
			Assert.True(r.InsertData(), r.ErrorMsg);
			var g = new RecurringPayment { Connection = Db.Open(), CurrencyFactor = 1, SameCurrency = true };
			// SameCurrency and factor 1 make the generated payment's converted amounts equal its
			// own.
			Assert.True(g.GenerateRecurringPayment(r.ID, new DateTime(2024, 2, 15), 2), g.ErrorMsg);
			// RefNo is unique, so exactly one Master Control row matches. No row would give 0
			// through Pb.Int.
			return Pb.Int("SELECT ID FROM Journal WHERE RefNo = @p0 AND TranType = 'Payment' AND TranSubType = 'Master Control'", r.RefNo);
		}

		[Fact]
		public void RecurringPayment_TemplateGenerateAllocatesAndLocks()
		{
			int sup = Pb.Supplier(), bank = Pb.Nominal(), ctl, an, vat;
			var inv = PurchaseDocumentTests.Invoice(sup, out ctl, out an, out vat);
			int pay = PaymentFor(sup, bank, 150, "Yes");
			// The 150 auto-allocated payment meets the 120 invoice. Each records 120 allocated,
			// the supplier falls from 120 to -30, and the bank is credited 150.
			Assert.Equal(new[] { 120.0, 120, -30, 150 }, new[] { Pb.Alloc(inv.ID), Pb.Alloc(pay), Pb.Bal(sup), Pb.Cr(bank) });
			Assert.Equal(1, Pb.Rows("Allocation", "AdjID = @p0 AND DocID = @p1 AND Amount = 120", pay, inv.ID));
			var t = new RecurringPayment { Connection = Db.Open(), UserID = 1,
				ID = Pb.Int("SELECT ID FROM RecurringJournal WHERE SupplierID = @p0 AND TranType = 'Payment'", sup) };
			Assert.True(t.FetchData(), t.ErrorMsg);
			Assert.Equal(150, t.GrossAmount);
			Assert.True(t.SetLock() && t.ReleaseLock(), t.ErrorMsg);
			t.RefNo = "HDR";
			Assert.True(t.UpdateHeaderData() && t.DeleteData(), t.ErrorMsg);
			Assert.Equal(0, Pb.Rows("RecurringJournal", "ID = @p0", t.ID));
		}
	}

	/// <summary>
	/// Loading, listing and editing payments produced by PaymentFor, plus the helper queries a
	/// payment screen uses.
	/// </summary>
	public class PaymentTests
	{
		[Fact]
		public void Payment_ListLoadHelpersAndUpdate()
		{
			int sup = Pb.Supplier(), bank = Pb.Nominal(), ctl, an, vat;
			var inv = PurchaseDocumentTests.Invoice(sup, out ctl, out an, out vat);
			int pay = RecurringTests.PaymentFor(sup, bank, 150, "Yes");
			int other = RecurringTests.PaymentFor(sup, bank, 40, "No");
			// The account is flagged as a bank with CurrencyID 7, so the grid can filter by its
			// description and GetBankCurrency has a value to return.
			Db.Scalar("UPDATE NominalAnalysis SET IsBankAcc = 'Yes', CurrencyID = 7 WHERE ID = @p0", bank);
			var p = new Payment { Connection = Db.Open(), ID = pay, RelateUser = true };
			Assert.True(Pb.Has(p.FetchGridData(Db.Scalar("SELECT Description FROM NominalAnalysis WHERE ID = @p0", bank).ToString(), "Current Year Transactions"), pay));
			Assert.True(p.FetchData(), p.ErrorMsg);
			Assert.Equal(new object[] { sup, bank, 150.0, "C" }, new object[] { p.SupplierID, p.NominalID, p.GrossAmount, p.YearFlag });
			// Both unpaid-invoice helpers are expected to return 40, the same figure as the
			// unallocated second payment. GetBankCurrency returns the 7 set above.
			Assert.Equal(new[] { 40.0, 40, 7 }, new[] { p.GetUnPaidInvoices1(sup, pay), p.GetUnPaidInvoices(sup, pay, 1), p.GetBankCurrency(bank) });
			// Only the 40 payment has nothing allocated. The single row's first column holds its
			// ID as text.
			Assert.Equal(other.ToString(), Pb.R(p.FetchUnAllocatedPayment(sup)).Single()[0]);
			int cc = Db.Insert("INSERT INTO CostCentre (Code, Description) VALUES (@p0, 'split')", Db.Unique("C"));
			Db.Insert("INSERT INTO NominalCCBreakdown (NominalID, CostCentreID, Percentage) VALUES (@p0, @p1, 100)", an, cc);
			Assert.True(Pb.Has(p.GetNominalCostCentreSplit(an), cc));
			Assert.True(Pb.Has(p.FetchInvoiceData(sup), inv.ID));
			// an edit keeps the supplier balance, writes the payee and takes back the allocation
			p.Payee = "New payee";
			double balance = Pb.Bal(sup);
			Assert.True(p.BeginTransaction() && p.UpdateData(), p.ErrorMsg);
			p.CommitTransaction();
			Assert.Equal("New payee", Db.Scalar("SELECT Payee FROM Journal WHERE ID = @p0", pay));
			// The edit clears the 120 allocation and its Allocation row. The supplier balance and
			// the bank's 150 + 40 = 190 credit stay as they were.
			Assert.Equal(new[] { 0.0, 0, balance, 190 }, new[] { Pb.Alloc(inv.ID), Pb.Rows("Allocation", "AdjID = @p0", pay), Pb.Bal(sup), Pb.Cr(bank) });
		}

		[Fact]
		public void Payment_AnalysisWithoutCostCentreAndUnreachableServer()
		{
			int pay = RecurringTests.PaymentFor(Pb.Supplier(), Pb.Nominal(), 70, "No");
			// Clears CostCentreID on the payment's analysis rows only. The rows are reached
			// through the TranID of the Master Control row.
			Db.Scalar("UPDATE Journal SET CostCentreID = NULL WHERE TranID = (SELECT TranID FROM Journal WHERE ID = @p0) AND TranType = 'Payment' AND TranSubType = 'Analysis'", pay);
			var p = new Payment { Connection = Db.Open(), ID = pay };
			Assert.True(p.FetchData(), p.ErrorMsg);
			// Record.Exception catches anything the listing throws. Only the reload that follows
			// is asserted.
			Record.Exception(() => p.FetchNominalAnalysisData());
			// the listing leaves the connection fit for the next load
			Assert.True(p.FetchData(), p.ErrorMsg);
			var none = Db.Down();
			// The Db.Down() connection makes both the edit and the reversal report false.
			Assert.False(new Payment { Connection = none, ID = pay }.UpdateData());
			Assert.False(new Payment { Connection = none, ID = pay }.ReverseAllocation());
		}
	}

	/// <summary>
	/// Allocations between a supplier's invoices, payments, credit notes and journals. Checks cover
	/// AllocAmount on Master rows and the Allocation table.
	/// </summary>
	public class PurchaseAllocationTests
	{
		[Fact]
		public void PurchaseAllocation_ListAllocateRemoveAndLock()
		{
			int sup = Pb.Supplier(), ctl, an, vat, cctl;
			var inv = PurchaseDocumentTests.Invoice(sup, out ctl, out an, out vat);
			// The supplier has an open 120 invoice, an unallocated 60 payment and a 10 credit
			// note, each listed as allocable.
			int pay = RecurringTests.PaymentFor(sup, Pb.Nominal(), 60, "No");
			var cn = PurchaseDocumentTests.CreditNote(sup, 10, out cctl);
			var a = new PurchaseAllocation { Connection = Db.Open(), SupplierID = sup };
			var open = a.FetchSupplierAllocableData(sup, true, false, false);
			Assert.True(Pb.Has(open, inv.ID) && Pb.Has(open, pay) && Pb.Has(open, cn.ID));
			// InsertAllocationData runs the payment's allocation in a transaction of its own
			Assert.True(a.InsertAllocationData(inv.ID, "Invoice", inv.TranDate, pay, "Payment", new DateTime(2024, 2, 15), 0, 60, ctl, 0, -1, vat)
				&& a.InsertAllocationForCreditNote(inv.ID, cn.ID, -1, vat, 10), a.ErrorMsg);
			// 60 from the payment plus 10 from the note leaves 70 allocated on the invoice. Each
			// source carries its own amount.
			Assert.Equal(new[] { 70.0, 60, 10 }, new[] { Pb.Alloc(inv.ID), Pb.Alloc(pay), Pb.Alloc(cn.ID) });
			// Once fully allocated, the 60 payment no longer appears among the supplier's
			// allocable items.
			Assert.False(Pb.Has(a.FetchSupplierAllocableData(sup, true, false, false), pay));
			Assert.True(a.DeleteAllocationData(inv.ID, "Purchase Invoice", inv.TranDate, pay, "Payment", new DateTime(2024, 2, 15), 60, -1), a.ErrorMsg);
			// Removing the payment allocation deletes its Allocation row and sets the payment's
			// AllocAmount back to 0.
			Assert.Equal(new[] { 0.0, 0 }, new[] { Pb.Rows("Allocation", "AdjID = @p0", pay), Pb.Alloc(pay) });
			Assert.True(a.SetLock(), a.ErrorMsg);
			// While a holds the supplier allocation lock, another user's object for the same
			// supplier is refused.
			Assert.False(new PurchaseAllocation { Connection = Db.Open(), SupplierID = sup, UserID = 2 }.SetLock());
			Assert.True(a.ReleaseLock(), a.ErrorMsg);
		}

		[Fact]
		public void PurchaseAllocation_JournalBulkRemoveAllAndRecalculate()
		{
			int sup = Pb.Supplier(), ctl, an, vat;
			var inv = PurchaseDocumentTests.Invoice(sup, out ctl, out an, out vat);
			var j = new PurchaseJournal { Connection = Db.Open(), JournalNo = Db.Unique("PJ"), TranDate = inv.TranDate, JournalType = "Credit",
				SupplierID = sup, NominalID = Pb.Nominal(), NetAmount = 20, GrossAmount = 20, CurrencyFactor = 1 };
			Assert.True(j.BeginTransaction() && j.InsertData() && j.InsertNomAnalSplitData(20, 0, 0, "Z", 0, an, 0, vat, "j", "C"), j.ErrorMsg);
			j.CommitTransaction();
			// dtblAlloc starts as an empty table. InsertAllocationForJournal below runs with it in
			// that state.
			var a = new PurchaseAllocation { Connection = Db.Open(), SupplierID = sup, dtblAlloc = new DataTable() };
			Assert.True(a.InsertAllocationForJournal(inv.ID, j.ID, -1, vat, 20, 0), a.ErrorMsg);
			Assert.Equal(new[] { 20.0, 20 }, new[] { Pb.Alloc(inv.ID), Pb.Alloc(j.ID) });
			// the bulk insert writes the added rows of dtblAlloc
			foreach (var c in "DocID AdjID ClientID JobID CreatedBy LastChangedBy".Split()) a.dtblAlloc.Columns.Add(c, typeof(int));
			foreach (var c in "DocTranType AdjTranType".Split()) a.dtblAlloc.Columns.Add(c, typeof(string));
			foreach (var c in "DocTranDate AdjTranDate CreatedOn LastChangedOn".Split()) a.dtblAlloc.Columns.Add(c, typeof(DateTime));
			foreach (var c in "Amount Discount ConvAmount ConvDiscount".Split()) a.dtblAlloc.Columns.Add(c, typeof(decimal));
			// One extra allocation of 5 between the invoice and the journal. The invoice then has
			// two Allocation rows: the 20 from the journal call and this one.
			a.dtblAlloc.Rows.Add(inv.ID, j.ID, 0, 0, 1, 1, "Purchase Invoice", "Purchase Journal", inv.TranDate, inv.TranDate, DateTime.Today, DateTime.Today, 5m, 0m, 5m, 0m);
			Assert.True(a.InsertAllocation());
			Assert.Equal(2, Pb.Rows("Allocation", "DocID = @p0", inv.ID));
			Assert.True(a.DeleteAllAllocData(), a.ErrorMsg);
			// DeleteAllAllocData removes both Allocation rows and sets both AllocAmount values
			// back to 0.
			Assert.Equal(new[] { 0.0, 0, 0 }, new[] { Pb.Rows("Allocation", "DocID = @p0", inv.ID), Pb.Alloc(inv.ID), Pb.Alloc(j.ID) });
			// without the Registration MultiCurrency flag every converted figure is the document's own
			Db.Scalar("UPDATE Journal SET ConvCredit = 1, ConvGrossAmount1 = 1 WHERE ID = @p0", inv.ID);
			// ConvCredit and ConvGrossAmount1 were set to 1 beforehand. UpdateJournal puts both
			// back to the invoice's own 120.
			a.UpdateJournal();
			Assert.Equal(new[] { 120.0, 120 }, new[] { Pb.Num("SELECT ConvCredit FROM Journal WHERE ID = @p0", inv.ID), Pb.Num("SELECT ConvGrossAmount1 FROM Journal WHERE ID = @p0", inv.ID) });
			// a line whose nominal account is gone is recalculated with the others
			Db.Scalar("UPDATE Journal SET NominalID = 0 WHERE ID = @p0", j.ID);
			Db.Scalar("UPDATE Journal SET ConvCredit = 1 WHERE ID = @p0", inv.ID);
			a.UpdateJournal1();
			Assert.Equal(120, Pb.Num("SELECT ConvCredit FROM Journal WHERE ID = @p0", inv.ID));
		}

		[Fact]
		public void PurchaseAllocation_UnreachableServerReportsFalse()
		{
			// each call opens a transaction of its own on a server that does not answer
			var a = new PurchaseAllocation { Connection = Db.Down(), SupplierID = 1 };
			// Every call on the Db.Down() connection must return false without throwing. The last
			// check confirms ErrorMsg holds a message.
			DateTime day = new DateTime(2024, 2, 1);
			Assert.False(a.DeleteAllocationData(1, "Purchase Invoice", day, 2, "Payment", day, 10, -1));
			Assert.False(a.DeleteAllocationDataOptimize(1, "Purchase Invoice", day, 2, "Payment", day, 10, -1));
			Assert.False(a.DeleteAllocUpdateJournal(1, "Purchase Invoice", 2, "Payment"));
			Assert.False(a.InsertAllocationData(1, "Invoice", day, 2, "Payment", day, 0, 10, 1, 0, -1, 1));
			Assert.False(a.InsertAllocationForJournal(1, 2, -1, 1, 10, 0));
			Assert.False(a.InsertAllocationForCreditNote(1, 2, -1, 1, 10));
			Assert.False(a.InsertAllocationForPayment(1, 2, -1, 0, 0, 10));
			Assert.False(a.DeleteAllAllocData());
			Assert.False(string.IsNullOrEmpty(a.ErrorMsg));
		}
	}

	/// <summary>
	/// Cross-cutting rules: linked outlays recharged to a client job, listings that return null on
	/// failure, currency conversion and document locks.
	/// </summary>
	public class PurchaseRulesTests
	{

		[Fact]
		public void PurchaseDocuments_LinkedOutlaysRechargeClientJob()
		{
			int sup = Pb.Supplier(), ctl, an, vat;
			int client = Db.Insert("INSERT INTO Client (Code, WIPBalance) VALUES (@p0, 0)", Db.Unique("C"));
			int job = Db.Insert("INSERT INTO Job (ClientID, Code, Name, WIPBalance) VALUES (@p0, @p1, 'j', 0)", client, Db.Unique("J"));
			var p = PurchaseDocumentTests.Invoice(sup, out ctl, out an, out vat);
			// cost 200 with 30 markup recharges 230
			Assert.True(p.BeginTransaction() && p.InsertLinkOutlayData(client, job, 0, 0, 0, 0, 200, 120, "recharge", "C", 30), p.ErrorMsg);
			p.CommitTransaction();
			var c = PurchaseDocumentTests.CreditNote(sup, 50, out ctl);
			// The credit note's outlay is a cost of -50 with no markup. It lowers WIP by 50, so
			// client and job both end at 230 - 50 = 180.
			Assert.True(c.BeginTransaction() && c.InsertLinkOutlayData(client, job, 0, 0, 0, 0, -50, -50, "credit", "C", 0), c.ErrorMsg);
			c.CommitTransaction();
			Assert.Equal(230, Pb.Num("SELECT NetAmount FROM WIP WHERE LinkedOutlayRefID = @p0 AND TranType = 'Expense'", p.ID));
			Assert.Equal(new[] { 180.0, 180 }, new[] { Pb.Num("SELECT WIPBalance FROM Client WHERE ID = @p0", client), Pb.Num("SELECT WIPBalance FROM Job WHERE ID = @p0", job) });
			Assert.Single(p.FetchLinkedOutlayData(p.ID).Rows);
			Assert.Single(c.FetchLinkedOutlayData(c.ID).Rows);
			// Notes are updated by WIP row ID, found through LinkedOutlayRefID, and land in that
			// row's Narration.
			Assert.True(p.UpdateLinkOutlayNotes(Pb.Int("SELECT ID FROM WIP WHERE LinkedOutlayRefID = @p0", p.ID), "new note")
				&& c.UpdateLinkOutlayNotes(Pb.Int("SELECT ID FROM WIP WHERE LinkedOutlayRefID = @p0", c.ID), "credit note"), p.ErrorMsg + c.ErrorMsg);
			Assert.Equal(new object[] { "new note", "credit note" }, new[] { p.ID, c.ID }.Select(id => Db.Scalar("SELECT Narration FROM WIP WHERE LinkedOutlayRefID = @p0", id)));
			// Deleting each document also removes its WIP row and takes the client WIP back to 0.
			Assert.True(p.DeleteData() && c.DeleteData(), p.ErrorMsg + c.ErrorMsg);
			Assert.Equal(new[] { 0.0, 0 }, new[] { Pb.Rows("WIP", "LinkedOutlayRefID IN (@p0, @p1)", p.ID, c.ID), Pb.Num("SELECT WIPBalance FROM Client WHERE ID = @p0", client) });
		}

		[Fact]
		public void PurchaseDocuments_OutlayWithoutCallerTransaction()
		{
			int sup = Pb.Supplier(), ctl, an, vat;
			int client = Db.Insert("INSERT INTO Client (Code, WIPBalance) VALUES (@p0, 0)", Db.Unique("C"));
			int job = Db.Insert("INSERT INTO Job (ClientID, Code, Name, WIPBalance) VALUES (@p0, @p1, 'j', 0)", client, Db.Unique("J"));
			// each document is posted and committed first, so its own command and connection are closed
			var p = PurchaseDocumentTests.Invoice(sup, out ctl, out an, out vat);
			var c = PurchaseDocumentTests.CreditNote(sup, 50, out ctl);
			// Outlays added after the documents are committed, with no BeginTransaction, must
			// reach the same 180 WIP as the in-transaction path.
			Assert.True(p.InsertLinkOutlayData(client, job, 0, 0, 0, 0, 200, 120, "recharge", "C", 30), p.ErrorMsg);
			Assert.True(c.InsertLinkOutlayData(client, job, 0, 0, 0, 0, -50, -50, "credit", "C", 0), c.ErrorMsg);
			Assert.Equal(new[] { 180.0, 180 }, new[] { Pb.Num("SELECT WIPBalance FROM Client WHERE ID = @p0", client), Pb.Num("SELECT WIPBalance FROM Job WHERE ID = @p0", job) });
		}

		[Fact]
		public void PurchaseDocuments_UnreachableServerListsNull()
		{
			var p = new PurchaseInvoice { Connection = Db.Down() };
			Assert.Null(p.FetchGridData("Current Year Transactions"));
			// On the Db.Down() connection, each listing overload and each document class returns
			// null instead of throwing.
			Assert.Null(p.FetchGridData("Current Year Transactions", true));
			Assert.Null(p.FetchAllocationGridData());
			Assert.Null(new PurchaseCreditNote { Connection = Db.Down() }.FetchGridData("Current Year Transactions"));
			Assert.Null(new PurchaseJournal { Connection = Db.Down() }.FetchGridData("Current Year Transactions"));
		}

		[Fact]
		public void PurchaseDocuments_CurrencyConversionAndAllocationGrid()
		{
			int sup = Pb.Supplier(), ctl, an, vat;
			var p = PurchaseDocumentTests.Invoice(sup, out ctl, out an, out vat);
			p.CurrencyFactor = 0.5;
			// At factor 0.5 the 120 control credit converts to 60 and the 100 analysis debit to
			// 50.
			p.RecalculateConvertedAmount();
			Assert.Equal(60, Pb.Num("SELECT ConvCredit FROM Journal WHERE ID = @p0", p.ID));
			Assert.Equal(50, Pb.Num("SELECT ConvDebit FROM Journal WHERE TranID = @p0 AND TranType = 'Purchase Invoice' AND TranSubType = 'Analysis'", p.TranID));
			// the payment's Control line is listed with its unallocated amount
			int pay = RecurringTests.PaymentFor(sup, Pb.Nominal(), 45, "No");
			// The payment's Control row is found through the TranID of its Master Control row.
			int payControl = Pb.Int("SELECT ID FROM Journal WHERE TranID = (SELECT TranID FROM Journal WHERE ID = @p0) AND TranType = 'Payment' AND TranSubType = 'Control'", pay);
			// No allocation was made, so the full 45 shows as UnAllocAmount.
			Assert.Equal(45, Convert.ToDouble(Pb.R(p.FetchAllocationGridData()).Single(r => Convert.ToInt32(r["ID"]) == payControl)["UnAllocAmount"]));
		}

		[Fact]
		public void PurchaseDocuments_LocksTakeDocumentAndSupplier()
		{
			int sup = Pb.Supplier(), ctl, an, vat;
			var p = PurchaseDocumentTests.Invoice(sup, out ctl, out an, out vat);
			// An invoice lock also takes its supplier. Another user's supplier allocation lock is
			// refused, with an ErrorMsg naming "Supplier Allocation".
			Assert.True(p.SetLock(), p.ErrorMsg);
			var other = new PurchaseAllocation { Connection = Db.Open(), SupplierID = sup, UserID = 2 };
			Assert.False(other.SetLock());
			Assert.Contains("Supplier Allocation", other.ErrorMsg);
			Assert.True(p.ReleaseLock() && other.SetLock() && other.ReleaseLock(), p.ErrorMsg + other.ErrorMsg);
			var c = new PurchaseCreditNote { Connection = Db.Open(), ID = p.ID, SupplierID = sup };
			var j = new PurchaseJournal { Connection = Db.Open(), ID = p.ID, SupplierID = sup };
			// Once the invoice and allocation locks are released, credit note and journal objects
			// on the same ID and supplier can each lock and release.
			Assert.True(c.SetLock() && c.ReleaseLock() && j.SetLock() && j.ReleaseLock(), c.ErrorMsg + j.ErrorMsg);
		}
	}
}

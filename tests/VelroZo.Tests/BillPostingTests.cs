/*
 * Tests sales bill and sales credit note posting against a live database, checking the journal,
 * WIP, allocation, nominal and balance rows that each step writes. Each test makes its own client,
 * job and WIP rows and drives one posting object through BeginTransaction, its insert and balance
 * calls, and EndTransaction, then reads the stored values back. Several tests reload a posting
 * into a fresh object by TranID to check that FetchData returns what was written. The delete paths
 * first reverse the same balances inside a transaction, and only then remove the rows.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using VelroZo;
using R = VelroZo.Tests.FeesRows;

namespace VelroZo.Tests
{
	/// <summary>
	/// xUnit never runs tests of one collection in parallel, so these classes and any other class
	/// marked FeesWip do not interleave their writes to the same tables.
	/// </summary>
	[Collection("FeesWip")]
	public class BillPostingTests
	{
		/// <summary>
		/// Returns a draft bill for the given client and job with its net and VAT amounts set but
		/// nothing posted yet; the parent client is the client itself unless a test overrides it,
		/// as WriteOffHeaderTakesParentClient does.
		/// </summary>
		internal static BillPosting NewBill(int client, int job, double net, double vat)
		{
			var b = new BillPosting { Connection = Db.Open(), ConnStr = Db.ConnectionString };
			b.InitializeData();
			b.UserID = 1; b.TranID = R.Ref(); b.ParentClientID = client; b.ClientID = client; b.JobID = job;
			b.DocNo = Db.Unique("INV"); b.REFNO = "R"; b.TranDate = DateTime.Today; b.PeriodNo = R.Ref(); b.YearFlag = "C";
			b.SalesControlID = R.Nominal(); b.VATControlID = R.Nominal(); b.DefAnalysisID = R.Nominal();
			b.NetAmount = net; b.VATAmount = vat; b.Narration = "Bill"; b.SplitNarration = "Fees"; b.RecoveryNarration = "Rec"; b.ProformaBill = "No"; b.IgnoreWIP = "No";
			b.CurrentStatus = "Draft"; b.ConversionRate = 1; b.BillRaisedCont = R.WipCode(); b.WIPBilledCont = R.WipCode();
			return b;
		}

		// Posts net + vat, billing wipAlloc of the time row.
		internal static void Post(BillPosting b, int time, double wipAlloc)
		{
			// The posting order these tests rely on: bill journal, the bill's WIP rows, the
			// allocation against the time row, then nominal, WIP and client/job balances, all
			// between BeginTransaction and EndTransaction.
			b.BeginTransaction();
			// Each assertion passes b.ErrorMsg as its message, so a failed step reports the
			// posting object's own error text.
			Assert.True(b.InsertBill("Add", false), b.ErrorMsg);
			Assert.True(b.InsertWIP(b.ID, "Bill", b.TranDate, b.PeriodNo, b.ClientID, b.JobID, 0, 0, b.NetAmount, wipAlloc, 0, 0, 0, b.VATAmount, 0, 0, 0), b.ErrorMsg);
			Assert.True(b.InsertWIPAlloc(time, 0, "Time", DateTime.Today, b.ID, "Bill", b.TranDate, wipAlloc), b.ErrorMsg);
			// AdjustAlloc("Apply") runs after InsertWIPAlloc; the delete path later calls
			// AdjustAlloc("Reverse") before DeleteWIPAlloc, in the mirror order.
			b.AdjustAlloc("Apply");
			Assert.True(b.UpdateNomAnalBalance(false), b.ErrorMsg);
			Assert.True(b.UpdateWIPBalance(false), b.ErrorMsg);
			b.UpdateClientFeesBalance(); b.UpdateJobFeesBalance(); b.UpdateClientWIPBalance(); b.UpdateJobWIPBalance();
			b.EndTransaction();
		}

		[Fact]
		public void PostApproveLoadListDelete()
		{
			// Worked case: a time row of 100 is billed at net 100 plus VAT 20, and 40 of the time
			// is allocated to the bill.
			int client = R.Client(), job = R.Job(client), code = R.WipCode();
			int time = R.Wip(client, job, "Time", "", 100, code);
			// Seeds the client's WIP balance at 100, so that billing 40 leaves the 60 expected
			// below.
			Db.Scalar("UPDATE Client SET WIPBalance=100 WHERE ID=@p0", client);
			BillPosting b = NewBill(client, job, 100, 20);
			Post(b, time, 40);

			// Three journal rows are expected: the master line, its VAT line and its analysis
			// line.
			Assert.Equal(3, R.Num("SELECT COUNT(*) FROM Journal WHERE TranID=@p0 AND TranType='Sales Invoice'", b.TranID));
			// Gross 120 is net 100 plus VAT 20 on the master debit; the analysis credit carries
			// only the net 100.
			Assert.Equal(120, R.Get("Journal.Debit", b.ID));
			Assert.Equal(120, R.Get("NominalAnalysis.Debit", b.SalesControlID));
			Assert.Equal(100, R.Get("NominalAnalysis.Credit", b.DefAnalysisID));
			Assert.Equal(120, R.Num("SELECT GrossAmount FROM WIP WHERE JournalID=@p0 AND TranSubType='Bills Raised'", b.ID));
			Assert.Equal(40, R.Num("SELECT NetAmount FROM WIP WHERE JournalID=@p0 AND TranSubType='WIP Billed'", b.ID));
			Assert.Equal(40, R.Num("SELECT Amount FROM WIPAllocation WHERE WIPID=@p0 AND AdjID=@p1", time, b.ID));
			// The time row keeps 100 less the 40 allocated.
			Assert.Equal(60, R.Get("WIP.Balance", time));
			Assert.Equal(100, R.Get("WIPAnalysis.Debit", b.BillRaisedCont));
			Assert.Equal(40, R.Get("WIPAnalysis.Credit", b.WIPBilledCont));
			Assert.Equal(120, R.Get("Client.FeesBalance", client));
			Assert.Equal(120, R.Get("Job.FeesBalance", job));
			Assert.Equal(60, R.Get("Client.WIPBalance", client));

			// ApproveBill with "SignOff" is expected to mark the journal "Signed Off" and flag the
			// Bills Raised WIP row as signed off.
			Assert.True(b.ApproveBill(7, "SignOff", false));
			Assert.Equal("Signed Off", Db.Scalar("SELECT CurrentStatus FROM Journal WHERE ID=@p0", b.ID));
			Assert.Equal("Yes", Db.Scalar("SELECT SignedOff FROM WIP WHERE JournalID=@p0 AND TranSubType='Bills Raised'", b.ID));

			// A fresh object given only a connection and the TranID must load the bill's ID and
			// net amount back.
			var read = new BillPosting { Connection = Db.Open(), TranID = b.TranID };
			Assert.True(read.FetchData(), read.ErrorMsg);
			Assert.Equal(b.ID, read.ID);
			Assert.Equal(100, read.NetAmount);
			Assert.Contains(read.FetchGridData("Sales Invoice", false, "").Rows.Cast<DataRow>(), r => Convert.ToInt32(r["ID"]) == b.ID);

			// Deletion reverses nominal, WIP, fees and WIP balances and the allocation first, then
			// removes allocation, WIP and journal rows, all in one transaction.
			b.BeginTransaction();
			Assert.True(b.UpdateNomAnalBalance(true), b.ErrorMsg);
			Assert.True(b.UpdateWIPBalance(true), b.ErrorMsg);
			b.ReverseClientFeesBalance(); b.ReverseJobFeesBalance(); b.ReverseClientWIPBalance(); b.ReverseJobWIPBalance();
			b.AdjustAlloc("Reverse");
			Assert.True(b.DeleteWIPAlloc("Bill"), b.ErrorMsg);
			Assert.True(b.DeleteWIP("Bill"), b.ErrorMsg);
			Assert.True(b.DeleteBillJournal(), b.ErrorMsg);
			b.EndTransaction();
			Assert.Null(Db.Scalar("SELECT ID FROM Journal WHERE TranID=@p0 AND TranType='Sales Invoice'", b.TranID));
			Assert.Null(Db.Scalar("SELECT ID FROM WIP WHERE JournalID=@p0 AND TranType='Bill'", b.ID));
			Assert.Null(Db.Scalar("SELECT WIPID FROM WIPAllocation WHERE AdjID=@p0", b.ID));
			// After reversal the time row is back to 100, client fees to 0 and client WIP to its
			// seeded 100.
			Assert.Equal(100, R.Get("WIP.Balance", time));
			Assert.Equal(0, R.Get("Client.FeesBalance", client));
			Assert.Equal(100, R.Get("Client.WIPBalance", client));
			Assert.Equal(0, R.Get("NominalAnalysis.Debit", b.SalesControlID));
			Assert.Equal(0, R.Get("WIPAnalysis.Credit", b.WIPBilledCont));
		}
		[Fact]
		public void SplitAmendChecksNumbersConversionAndWriteOff()
		{
			int client = R.Client(), job = R.Job(client), code = R.WipCode();
			int time = R.Wip(client, job, "Time", "", 100, code);
			BillPosting b = NewBill(client, job, 100, 20);
			Assert.False(b.IsBillDuplicate("Add", b.DocNo));
			Assert.True(b.IsClientWithJob());
			b.BeginTransaction();
			// InsertBill with true starts a split bill; the split and cost-centre lines below are
			// added to it.
			Assert.True(b.InsertBill("Add", true), b.ErrorMsg);
			// Two split lines of net 60 and 40 with VAT 12 and 8, plus a control of net 100 and
			// VAT 20, give the six journal rows checked below.
			Assert.True(b.InsertBillforSplit(60, 0, 0, "", 0, 12, b.DefAnalysisID, "A", 0), b.ErrorMsg);
			Assert.True(b.InsertBillforSplit(40, 0, 0, "", 0, 8, b.DefAnalysisID, "B", 0), b.ErrorMsg);
			Assert.True(b.InsertControlForCostCentre(100, 0, 0, "", 0, 20, 0, "C", 0), b.ErrorMsg);
			Assert.True(b.InsertWIP(b.ID, "Bill", b.TranDate, b.PeriodNo, client, job, 0, 0, 100, 40, 0, 0, 0, 20, 0, 0, 0), b.ErrorMsg);
			Assert.True(b.InsertWIPAlloc(time, 0, "Time", DateTime.Today, b.ID, "Bill", b.TranDate, 40), b.ErrorMsg);
			// Adds 5 to the WIP Billed row made by InsertWIP with 40, so that row reads 45.
			Assert.True(b.UpdateWIP(b.ID, client, job, "WIP Billed", 5, 0), b.ErrorMsg);
			Assert.True(b.InsertRecoveryProfitability(b.ID, 3, "Profit", b.TranDate, b.PeriodNo, client, job, code, 7, 0, 0), b.ErrorMsg);
			b.UpdateBillNumberinWIP();
			// With factor 1.23456 the gross 120 converts to 148.1472, expected stored as 148.15 on
			// both the journal and the Bills Raised WIP row.
			b.CurrencyFactor = 1.23456;
			b.RecalculateConvertedAmount();
			b.EndTransaction();
			Assert.Equal(6, R.Num("SELECT COUNT(*) FROM Journal WHERE TranID=@p0 AND TranType='Sales Invoice'", b.TranID));
			Assert.Equal(100, R.Num("SELECT SUM(Credit) FROM Journal WHERE TranID=@p0 AND TranSubType='Analysis'", b.TranID));
			Assert.Equal(120, R.Num("SELECT Debit FROM Journal WHERE TranID=@p0 AND TranSubType='Control'", b.TranID));
			Assert.Equal(148.15, R.Get("Journal.ConvDebit", b.ID));
			Assert.Equal(148.15, R.Num("SELECT ConvGrossAmount FROM WIP WHERE JournalID=@p0 AND TranSubType='Bills Raised'", b.ID));
			Assert.Equal(b.DocNo, Db.Scalar("SELECT DocNo FROM WIP WHERE ID=@p0", time));
			Assert.Equal(45, R.Num("SELECT NetAmount FROM WIP WHERE JournalID=@p0 AND TranSubType='WIP Billed'", b.ID));
			Assert.Equal(7, R.Num("SELECT NetAmount FROM WIP WHERE JournalID=@p0 AND TranSubType='Profit' AND StaffID=3", b.ID));
			// The bill's own document number counts as a duplicate in Add mode but not in Edit
			// mode.
			Assert.True(b.IsBillDuplicate("Add", b.DocNo));
			Assert.False(b.IsBillDuplicate("Edit", b.DocNo));
			Assert.True(b.IsWIPAllocated());
			Assert.True(b.IsAdjusted());
			Assert.False(b.IsBillPaid());
			Assert.True(b.IsBillDeleteable());
			Assert.True(b.IsBillEditable());

			// Amending as an unsplit bill rewrites the master line and its VAT and analysis lines.
			b.NetAmount = 90; b.VATAmount = 0;
			b.BeginTransaction();
			// Editing as unsplit leaves three journal rows with master debit 90, since VAT is now
			// 0.
			Assert.True(b.InsertBill("Edit", false), b.ErrorMsg);
			b.RecalculateConvertedAmount();
			// The document number is passed with spaces around it; the test then expects the time
			// row's DocNo to read empty.
			b.UpdateBillNumber(" " + b.DocNo + " ");
			// Write-off of 10 against the same WIP code, expected as a 10 debit on that code's
			// WIPAnalysis row and on both the write-off and its allocation rows.
			b.WriteOffAmount = 10; b.WIPCreditID = code; b.RelateUser = true;
			Assert.True(b.InsertWriteOffData(), b.ErrorMsg);
			Assert.True(b.InsertWriteOffAllocData(code, 10, b.BatchID), b.ErrorMsg);
			b.EndTransaction();
			Assert.Equal(3, R.Num("SELECT COUNT(*) FROM Journal WHERE TranID=@p0 AND TranType='Sales Invoice'", b.TranID));
			Assert.Equal(90, R.Get("Journal.Debit", b.ID));
			Assert.Equal(0, R.Num("SELECT ConvDebit FROM Journal WHERE TranID=@p0 AND TranSubType='Analysis'", b.TranID));
			Assert.Equal("", Db.Scalar("SELECT DocNo FROM WIP WHERE ID=@p0", time));
			Assert.Equal(10, R.Num("SELECT NetAmount FROM WIP WHERE ID=@p0 AND TranType='Write-Off'", b.WriteOffID));
			Assert.Equal(10, R.Num("SELECT NetAmount FROM WIP WHERE BatchID=@p0 AND TranType='Write-Off Alloc'", b.BatchID));
			Assert.Equal(10, R.Get("WIPAnalysis.Debit", code));
		}

		[Fact]
		public void GridsWithoutDraftSettingLocksAndStatusSweep()
		{
			int client = R.Client(), job = R.Job(client);
			BillPosting b = NewBill(client, job, 50, 0);
			Post(b, R.Wip(client, job, "Time", "", 50, R.WipCode()), 50);
			// DraftBilling is left unset, as a caller without draft billing does.
			var g = new BillPosting { Connection = Db.Open() };
			Assert.Contains(g.FetchGridData("Sales Invoice", "", "").Rows.Cast<DataRow>(), r => Convert.ToInt32(r["ID"]) == b.ID);
			Assert.Empty(g.FetchDraftGridData("Sales Invoice", false, "", "All", "", "", "", "", 0).Rows);
			Assert.True(g.FetchDraftGridData("Sales Invoice", false, "", "All", "", "", "", "", 0).Columns.Contains("OriginalDate"));
			// UpdateExistingBillStatus is expected to move the posted draft to "Signed Off", after
			// which the draft grid with "Yes" lists it.
			Assert.True(b.UpdateExistingBillStatus());
			Assert.Equal("Signed Off", Db.Scalar("SELECT CurrentStatus FROM Journal WHERE ID=@p0", b.ID));
			Assert.Contains(g.FetchDraftGridData("Sales Invoice", false, "", "All", "", "", "", "Yes", 0).Rows.Cast<DataRow>(), r => Convert.ToInt32(r["ID"]) == b.ID);

			// Two objects on the same bill for users 1 and 2: a lock held by one makes SetLock
			// fail for the other, with an error ending "this Bill".
			var l1 = new BillPosting { Connection = Db.Open(), UserID = 1, ID = b.ID, ClientID = client };
			var l2 = new BillPosting { Connection = Db.Open(), UserID = 2, ID = b.ID, ClientID = client };
			Assert.True(l1.SetLock(), l1.ErrorMsg);
			Assert.False(l2.SetLock());
			Assert.EndsWith("this Bill", l2.ErrorMsg);
			Assert.True(l1.ReleaseLock(), l1.ErrorMsg);
			// The ("Time", client) lock taken by user 2 likewise blocks user 1.
			Assert.True(l2.SetLock("Time", client), l2.ErrorMsg);
			Assert.False(l1.SetLock("Time", client));
			l2.ReleaseLock();
		}

		[Fact]
		public void AccruedWipRowPerAnalysisCode()
		{
			int client = R.Client(), job = R.Job(client), code1 = R.WipCode(), code2 = R.WipCode();
			BillPosting b = NewBill(client, job, 100, 0);
			Post(b, R.Wip(client, job, "Time", "", 100, R.WipCode()), 100);
			b.BeginTransaction();
			// Accrued WIP amounts add up per analysis code: -30 and -5 on code1 land in one row of
			// -35, while code2 keeps its own -20.
			Assert.True(b.UpdateWIP(b.ID, client, job, "Accrued WIP", -30, code1), b.ErrorMsg);
			Assert.True(b.UpdateWIP(b.ID, client, job, "Accrued WIP", -20, code2), b.ErrorMsg);
			Assert.True(b.UpdateWIP(b.ID, client, job, "Accrued WIP", -5, code1), b.ErrorMsg);
			b.EndTransaction();
			Assert.Equal(-35, R.Num("SELECT NetAmount FROM WIP WHERE JournalID=@p0 AND TranSubType='Accrued WIP' AND WIPDrID=@p1", b.ID, code1));
			Assert.Equal(-20, R.Num("SELECT NetAmount FROM WIP WHERE JournalID=@p0 AND TranSubType='Accrued WIP' AND WIPDrID=@p1", b.ID, code2));
		}

		[Fact]
		public void LoadSplitAndLinkedBillsThenPlainBillAndVatCode()
		{
			// A 20 percent VAT code used by both the split bill and the plain bill.
			int vat = Db.Insert("INSERT INTO VATRate(Code, Rate, Description) VALUES(@p0, 20, 'Std')", Db.Unique("V"));
			int linked = R.Client(), plain = R.Client();
			// The linked client is the MasterID of a "Linked for Billing" link, which is why the
			// reloaded split bill reports IsLink.
			Db.Scalar("INSERT INTO ClientLink(MasterID, ChildID, LinkType) VALUES(@p0, @p1, 'Linked for Billing')", linked, R.Client());
			BillPosting s = NewBill(linked, R.Job(linked), 100, 20);
			s.BeginTransaction();
			Assert.True(s.InsertBill("Add", true), s.ErrorMsg);
			Assert.True(s.InsertBillforSplit(100, 0, vat, "", 20, 20, s.DefAnalysisID, "A", 0), s.ErrorMsg);
			s.EndTransaction();
			BillPosting p = NewBill(plain, R.Job(plain), 50, 10);
			p.VATID = vat;
			p.BeginTransaction();
			Assert.True(p.InsertBill("Add", false), p.ErrorMsg);
			p.EndTransaction();

			var read = new BillPosting { Connection = Db.Open(), TranID = s.TranID };
			Assert.True(read.FetchData(), read.ErrorMsg);
			Assert.True(read.IsSplitted);
			// The split bill reads back VATID 0 even though its split line used the VAT code.
			Assert.Equal(0, read.VATID);
			Assert.True(read.IsLink);
			read.TranID = p.TranID;
			Assert.True(read.FetchData(), read.ErrorMsg);
			Assert.False(read.IsLink);
			Assert.Equal(vat, read.VATID);
			// VATRate is cleared so that SetVATCodeRate must fill the 20 from the VAT code's row.
			read.VATRate = 0;
			read.SetVATCodeRate();
			Assert.Equal(vat, read.VATID);
			Assert.Equal(20, read.VATRate);
		}

		[Fact]
		public void WriteOffHeaderTakesParentClient()
		{
			int parent = R.Client(), client = R.Client(), job = R.Job(client), code = R.WipCode();
			BillPosting b = NewBill(client, job, 0, 0);
			// The parent client differs from the bill's client here, and both write-off rows are
			// expected to carry the parent.
			b.ParentClientID = parent; b.WriteOffAmount = 10; b.WIPCreditID = code;
			b.BeginTransaction();
			Assert.True(b.InsertWriteOffData(), b.ErrorMsg);
			Assert.True(b.InsertWriteOffAllocData(code, 10, b.BatchID), b.ErrorMsg);
			b.EndTransaction();
			Assert.Equal(parent, R.Num("SELECT ParentClientID FROM WIP WHERE ID=@p0", b.WriteOffID));
			Assert.Equal(parent, R.Num("SELECT ParentClientID FROM WIP WHERE BatchID=@p0 AND TranType='Write-Off Alloc'", b.BatchID));
		}
	}

	[Collection("FeesWip")]
	public class BillCreditNoteTests
	{
		// Posts a 50 + 10 credit note, allocating alloc of it to the bill journal billJ.
		static BillCreditNotePosting Post(int client, int job, int billJ, double alloc)
		{
			// A credit note needs both Connection and DelConnection set before it is used.
			var c = new BillCreditNotePosting { Connection = Db.Open(), DelConnection = Db.Open(), ConnStr = Db.ConnectionString };
			c.InitializeData();
			c.UserID = 1; c.TranID = R.Ref(); c.ParentClientID = c.ComboClientID = client; c.ClientID = client; c.JobID = job; c.DocNo = Db.Unique("CRN"); c.RefNo = "R";
			c.TranDate = DateTime.Today; c.PeriodNo = R.Ref(); c.YearFlag = "C"; c.AddEditMode = "Add"; c.CurrentStatus = "Draft"; c.ConversionRate = 1;
			c.SalesControlID = R.Nominal(); c.VATControlID = R.Nominal(); c.AnalysisID = R.Nominal();
			c.NetAmount = 50; c.VATAmount = 10; c.GrossAmount = 60; c.Narration = "CN"; c.SplitNarration = "S"; c.EnhancedLinkedClientFunction = "No";
			c.BillRaisedCont = R.WipCode(); c.WIPBilledCont = R.WipCode();
			// JobDataTable is the allocation grid for the client and job, with alloc placed
			// against the bill journal billJ.
			c.JobDataTable = R.Alloc(c.FetchAllocGridData(client, job, 0, false), billJ, alloc);
			// Posting order: journal, WIP rows, the allocation grid, then nominal and fees
			// balances, inside one transaction.
			c.BeginTransaction();
			Assert.True(c.InsertJournal(false), c.ErrorMsg);
			c.InsertWIPData();
			c.AdjustAllocationGrid();
			Assert.True(c.UpdateNomAnalBalance(false), c.ErrorMsg);
			c.UpdateClientFeesBalance(); c.UpdateJobFeesBalance();
			c.EndTransaction();
			return c;
		}

		[Fact]
		public void PostAllocateApproveLoadDelete()
		{
			int client = R.Client(), job = R.Job(client);
			// Worked case: a 120 bill with its Bills Raised WIP row, and a credit note of net 50
			// plus VAT 10 with 60 of it allocated to that bill.
			int billJ = R.Jnl(client, job, "Sales Invoice", 120);
			int billW = R.Wip(client, job, "Bill", "Bills Raised", 120, 0, billJ);
			BillCreditNotePosting c = Post(client, job, billJ, 60);
			int tran = c.TranID;
			Assert.Equal(3, R.Num("SELECT COUNT(*) FROM Journal WHERE TranID=@p0 AND TranType='Sales Credit Note'", tran));
			Assert.Equal(60, R.Get("Journal.Credit", c.ID));
			Assert.Equal(60, R.Get("NominalAnalysis.Credit", c.SalesControlID));
			// The note's WIP row holds the gross 60 as negative.
			Assert.Equal(-60, R.Num("SELECT GrossAmount FROM WIP WHERE JournalID=@p0 AND TranType='Sales Credit Note'", c.ID));
			Assert.Equal(60, R.Num("SELECT Amount FROM Allocation WHERE DocID=@p0 AND AdjID=@p1", billJ, c.ID));
			Assert.Equal(60, R.Get("WIP.AllocAmount", billW));
			Assert.Equal(60, R.Get("Journal.AllocAmount", billJ));
			// The note's 60 gross comes off the client's fees balance, expected to end at -60.
			Assert.Equal(-60, R.Get("Client.FeesBalance", client));

			// ApproveBill with "Approve" is expected to set the journal status to "Approved".
			Assert.True(c.ApproveBill(7, "Approve", false));
			Assert.Equal("Approved", Db.Scalar("SELECT CurrentStatus FROM Journal WHERE ID=@p0", c.ID));
			var read = new BillCreditNotePosting { Connection = Db.Open(), TranID = tran };
			Assert.True(read.FetchData(), read.ErrorMsg);
			Assert.Equal(50, read.NetAmount);
			Assert.Contains(read.FetchGridData("Sales Credit Note", false, "").Rows.Cast<DataRow>(), r => Convert.ToInt32(r["ID"]) == c.ID);

			// Balances and allocated amounts are reversed in the note's own transaction before the
			// separate delete below.
			c.BeginTransaction();
			Assert.True(c.UpdateNomAnalBalance(true), c.ErrorMsg);
			c.ReverseClientFeesBalance(); c.ReverseJobFeesBalance();
			c.UpdateAllocatedAmount("Delete");
			c.EndTransaction();
			// DeleteData runs outside any open transaction of the object (it reopens Connection).
			var del = new BillCreditNotePosting { Connection = Db.Open(), DelConnection = Db.Open() };
			Assert.True(del.DeleteData(c.ID, tran, client, job, c.DocNo), del.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM Journal WHERE TranID=@p0 AND TranType='Sales Credit Note'", tran));
			Assert.Null(Db.Scalar("SELECT ID FROM Allocation WHERE AdjID=@p0", c.ID));
			Assert.Null(Db.Scalar("SELECT ID FROM WIP WHERE JournalID=@p0 AND TranType='Sales Credit Note'", c.ID));
			// After deletion the bill's allocation is back to 0 and its WIP row keeps its full 120
			// balance.
			Assert.Equal(0, R.Get("WIP.AllocAmount", billW));
			Assert.Equal(120, R.Get("WIP.Balance", billW));
			Assert.Equal(0, R.Get("Journal.AllocAmount", billJ));
			Assert.Equal(0, R.Get("Client.FeesBalance", client));
			Assert.Equal(0, R.Get("NominalAnalysis.Credit", c.SalesControlID));
		}
	
		[Fact]
		public void ChecksWipAllocationRebuildConversionAndLocks()
		{
			int client = R.Client(), job = R.Job(client);
			int billJ = R.Jnl(client, job, "Sales Invoice", 120);
			R.Wip(client, job, "Bill", "Bills Raised", 120, 0, billJ);
			int time = R.Wip(client, job, "Time", "", 100, R.WipCode());
			BillCreditNotePosting c = Post(client, job, billJ, 60);
			Assert.True(c.IsBillDuplicate("Add", c.DocNo));
			Assert.False(c.IsBillDuplicate("Edit", c.DocNo));
			c.BeginTransaction();
			// A -20 WIP allocation against the time row, stored under AdjTranType "Sales Cr.
			// Note".
			Assert.True(c.InsertWIPAlloc(time, 0, "Time", -20), c.ErrorMsg);
			// With factor 2 the gross 60 converts to 120 on the master credit and the net 50 to
			// 100 on the analysis debit.
			c.CurrencyFactor = 2;
			c.RecalculateConvertedAmount();
			c.EndTransaction();
			Assert.Equal(-20, R.Num("SELECT Amount FROM WIPAllocation WHERE WIPID=@p0 AND AdjID=@p1 AND AdjTranType='Sales Cr. Note'", time, c.ID));
			Assert.Equal(120, R.Get("Journal.ConvCredit", c.ID));
			Assert.Equal(100, R.Num("SELECT ConvDebit FROM Journal WHERE TranID=@p0 AND TranSubType='Analysis'", c.TranID));
			Assert.True(c.IsDeleteable(c.ID));

			// Rebuild: allocations and fee balances are recounted from the WIP rows.
			Db.Scalar("UPDATE Journal SET AllocAmount=0 WHERE ID=@p0", billJ);
			Db.Scalar("UPDATE Client SET FeesBalance=0 WHERE ID=@p0", client);
			// The expected 60s match the 120 bill row and the -60 note row taken together.
			c.UpdateJournalAllocAmount(client);
			c.UpdateClientFeesBalance(client);
			c.UpdateClientJobFeesBalance(client);
			Assert.Equal(60, R.Get("Journal.AllocAmount", billJ));
			Assert.Equal(60, R.Get("Client.FeesBalance", client));
			Assert.Equal(60, R.Get("Job.FeesBalance", job));

			// Locks behave as for bills, with an error ending "this Sales Credit Note".
			var other = new BillCreditNotePosting { Connection = Db.Open(), UserID = 2, ID = c.ID, ClientID = client };
			c.UserID = 1;
			Assert.True(c.SetLock(), c.ErrorMsg);
			Assert.False(other.SetLock());
			Assert.EndsWith("this Sales Credit Note", other.ErrorMsg);
			Assert.True(c.ReleaseLock(), c.ErrorMsg);
			Assert.True(other.SetLock(), other.ErrorMsg);
			other.ReleaseLock();
		}

		[Fact]
		public void SplitLineAccruedWipAndVatCode()
		{
			int client = R.Client(), job = R.Job(client);
			int billJ = R.Jnl(client, job, "Sales Invoice", 120);
			R.Wip(client, job, "Bill", "Bills Raised", 120, 0, billJ);
			BillCreditNotePosting c = Post(client, job, billJ, 0);
			c.BeginTransaction();
			// The split line's VAT (6) differs from the note's VAT (10).
			Assert.True(c.InsertBillforSplit(30, 0, "", 0, 6, c.AnalysisID, "Split"), c.ErrorMsg);
			int code = R.WipCode();
			// Accrued WIP on one code adds up: 15 plus 5 gives a single row of 20.
			Assert.True(c.UpdateWIP(c.ID, client, job, "Accrued WIP", 15, code), c.ErrorMsg);
			Assert.True(c.UpdateWIP(c.ID, client, job, "Accrued WIP", 5, code), c.ErrorMsg);
			c.EndTransaction();
			// The split line's balance is its net 30 plus its own VAT 6, not the note's VAT.
			Assert.Equal(36, R.Num("SELECT Balance FROM Journal WHERE TranID=@p0 AND TranSubType='Analysis' AND NetAmount=30", c.TranID));
			Assert.Equal(20, R.Num("SELECT NetAmount FROM WIP WHERE JournalID=@p0 AND TranSubType='Accrued WIP' AND WIPDrID=@p1", c.ID, code));
			// The new line takes the credit note's document number and parent client.
			Assert.Equal(client, R.Num("SELECT ParentClientID FROM WIP WHERE JournalID=@p0 AND TranSubType='Accrued WIP' AND DocNo=@p1", c.ID, c.DocNo));

			// SetVATCodeRate on an object that has only a VATID fills the rate from that VAT
			// code's row.
			int vat = Db.Insert("INSERT INTO VATRate (Code, Rate) VALUES (@p0, 20)", Db.Unique("V"));
			var v = new BillCreditNotePosting { Connection = Db.Open(), VATID = vat };
			v.SetVATCodeRate();
			Assert.Equal(vat, v.VATID);
			Assert.Equal(20, v.VATRate);
		}

		[Fact]
		public void WipAllocationRebuildCountsBothSides()
		{
			int client = R.Client(), job = R.Job(client);
			int billJ = R.Jnl(client, job, "Sales Invoice", 120);
			R.Wip(client, job, "Bill", "Bills Raised", 120, 0, billJ);
			BillCreditNotePosting c = Post(client, job, billJ, 40);
			// A receipt pays 50 of the bill and the credit note is matched with 20 of the receipt.
			int recJ = R.Jnl(client, job, "Receipt", 100);
			int recW = R.Wip(client, job, "Receipt", "", 100, 0, recJ);
			string ins = "INSERT INTO Allocation (DocID, DocTranType, AdjID, AdjTranType, Amount, Discount, ConvDiscount, ClientID, JobID) VALUES (@p0, @p1, @p2, @p3, @p4, 0, 0, @p5, @p6)";
			Db.Scalar(ins, billJ, "Bill", recJ, "Receipt", 50, client, job);
			Db.Scalar(ins, recJ, "Receipt", c.ID, "Sales Credit Note", 20, client, job);
			// The receipt's WIP allocation counts both sides: 50 paid against the bill plus 20
			// matched to the note gives 70. The note's row adds its 40 against the bill and its 20
			// against the receipt, stored as -60.
			c.UpdateWIPAllocAmount(client);
			Assert.Equal(70, R.Get("WIP.AllocAmount", recW));
			Assert.Equal(-60, R.Num("SELECT AllocAmount FROM WIP WHERE JournalID=@p0 AND TranSubType='Bills Raised'", c.ID));
		}
	}
}

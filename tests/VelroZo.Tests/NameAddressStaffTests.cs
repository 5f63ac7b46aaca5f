/*
 * Tests of the VelroZo data classes against the shared database. Each test makes its own rows,
 * using Db.Unique codes so runs do not collide. It then drives a class's insert, fetch, update,
 * delete, lock and lookup methods and checks the results through Db.Scalar queries or the class's
 * ErrorMsg. Each object gets its own open connection. Db.Down supplies a connection that cannot
 * open, which checks that failing saves return false rather than throw. Helpers are shared across
 * the test classes: AddressTests.NewStaff, ContactNameTests.NewName and JobTests.NewRef.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using VelroZo;

namespace VelroZo.Tests
{
	public class AddressTests
	{
		internal static int NewStaff(string code, string email = "")
		{
			// The Name is "Staff " plus the code. Later tests match on that text, in a lock
			// message and in the partner history grid.
			return Db.Insert("INSERT INTO Staff (Code, Name, Email1) VALUES (@p0, @p1, @p2)", code, "Staff " + code, email);
		}

		[Fact]
		public void MaintainWithDuplicateAndInUseChecks()
		{
			string street = Db.Unique("Street ");
			var a = new Address { Connection = Db.Open(), Address11 = street, City1 = "Galway", UserID = 1 };
			Assert.True(a.InsertData(), a.ErrorMsg);
			// The second address has the same street and city and no ID. It is expected to be
			// found as a duplicate of a and to return a's ID.
			var dup = new Address { Connection = Db.Open(), Address11 = street, City1 = "Galway" };
			Assert.True(dup.IsDuplicateAddress());
			Assert.Equal(a.ID, dup.GetDuplicateAddressID());
			// Only ID is set. FetchData is expected to fill the other fields from the row.
			var r = new Address { Connection = Db.Open(), ID = a.ID };
			Assert.True(r.FetchData());
			Assert.Equal("Galway", r.City1);
			r.PostCode1 = "H91"; r.UserID = 1;
			Assert.True(r.UpdateData(), r.ErrorMsg);
			// Values read back are trimmed before comparing, as throughout these tests.
			Assert.Equal("H91", Db.Scalar("SELECT PostCode1 FROM Address WHERE ID=@p0", a.ID).ToString().Trim());

			// With a job using the address, the check made on behalf of a Job passes. The check
			// made on behalf of a Client fails, and ErrorMsg names Job.
			var job = JobTests.NewJob(JobTests.NewRef(), Db.Unique("J"), a.ID);
			Assert.True(a.IsAddressDeletable("Job"), a.ErrorMsg);
			Assert.False(a.IsAddressDeletable("Client"));
			Assert.Contains("Job", a.ErrorMsg);
			Assert.True(job.DeleteData(), job.ErrorMsg);
			// A fresh address that nothing refers to is expected to be deletable and then gone.
			var b = new Address { Connection = Db.Open(), Address11 = Db.Unique("Road "), UserID = 1 };
			Assert.True(b.InsertData());
			Assert.True(b.IsAddressDeletable("Client"), b.ErrorMsg);
			Assert.True(b.DeleteData());
			// Db.Scalar returns null when the query finds no row, so Assert.Null shows the row was
			// deleted.
			Assert.Null(Db.Scalar("SELECT ID FROM Address WHERE ID=@p0", b.ID));
		}

		[Fact]
		public void MailBookGroupsAndPlaceChecks()
		{
			string code = Db.Unique("E");
			NewStaff(code, code.ToLower() + "@example.com");
			var a = new Address { Connection = Db.Open() };
			string grp = Db.Unique("G");
			Db.Scalar("INSERT INTO EMailGroup (GroupName) VALUES (@p0)", grp);
			// FetchGridData(true) is expected to list staff e-mails and e-mail groups together. A
			// group appears by its name in the Name column.
			var book = a.FetchGridData(true).Rows.Cast<DataRow>();
			Assert.Contains(book, r => r["Email1"].ToString().Trim() == code.ToLower() + "@example.com");
			Assert.Contains(book, r => r["Name"].ToString().Trim() == grp);
			// FetchGridDataNew filters by the typed start of an address. The unique code leaves
			// exactly one match.
			Assert.Single(a.FetchGridDataNew(code.ToLower() + "@").Rows);
			// A staff name is expected to resolve to that staff member's Email1. Text that is
			// already an address comes back unchanged.
			Assert.Equal(code.ToLower() + "@example.com", a.ValidateEMailAddress("Staff " + code).Trim());
			Assert.Equal("nobody@x.org", a.ValidateEMailAddress("nobody@x.org"));

			Assert.True(a.DeleteGroup(grp), a.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT GroupName FROM EMailGroup WHERE GroupName=@p0", grp));

			string county = Db.Unique("Co");
			int cid = Db.Insert("INSERT INTO County (Description, CountryID) VALUES (@p0, 0)", county);
			Db.Scalar("INSERT INTO City (Description, CountyID, CountryID) VALUES (@p0, @p1, 0)", county + "town", cid);
			// ValidateCity is expected to return the city's county by name. ValidateCounty is
			// expected to return the county's ID.
			DataTable city = a.ValidateCity(county + "town");
			Assert.Equal(county, city.Rows[0]["CountyName"].ToString().Trim());
			Assert.Equal(cid, Convert.ToInt32(a.ValidateCounty(county).Rows[0]["CountyID"]));
			// An unknown city is expected to give a row with CountyID 0 rather than an empty
			// table.
			Assert.Equal(0, Convert.ToInt32(a.ValidateCity("nowhere" + county).Rows[0]["CountyID"]));
			// ValidateCountry is expected to return the ID that the Country insert made.
			Assert.Equal(Db.Insert("INSERT INTO Country (Description) VALUES (@p0)", county + "land"), a.ValidateCountry(county + "land"));
		}

		[Fact]
		public void ClientSlotsFourToSixSecondEmailsAndAServerDown()
		{
			var a = new Address { Connection = Db.Open(), Address11 = Db.Unique("Yard "), UserID = 1 };
			Assert.True(a.InsertData(), a.ErrorMsg);
			Db.Insert("INSERT INTO Client (Code, AddrID1) VALUES (@p0, @p1)", Db.Unique("C"), a.ID);
			// One client uses the address in slot 1 and another in slot 4, so the later slots are
			// counted too. The Client-side check then fails with a message about other Clients.
			Db.Insert("INSERT INTO Client (Code, AddrID4) VALUES (@p0, @p1)", Db.Unique("C"), a.ID);
			Assert.False(a.IsAddressDeletable("Client"));
			Assert.Contains("other Clients", a.ErrorMsg);

			string mail = Db.Unique("second").ToLower() + "@example.com";
			int name = Db.Insert("INSERT INTO Name (Name) VALUES (@p0)", "Name " + mail);
			// This client has an empty Email1 and an address in Email2. The Client mail list is
			// expected to show the second address in its Email1 column.
			Db.Insert("INSERT INTO Client (Code, NameID, FileAs, Email1, Email2) VALUES (@p0, @p1, @p0, '', @p2)", Db.Unique("C"), name, mail);
			Assert.Contains(a.FetchGridData(false, "Client").Rows.Cast<DataRow>(), r => r["Email1"].ToString().Trim() == mail);
			string jobMail = Db.Unique("job").ToLower() + "@example.com";
			int bare = Db.Insert("INSERT INTO Client (Code, NameID, FileAs) VALUES (@p0, @p1, @p0)", Db.Unique("C"), name);
			// This client has no e-mail, but its job has one. The "All" list is expected to
			// include the job's address.
			Db.Insert("INSERT INTO Job (ClientID, Code, Name, Email1) VALUES (@p0, @p1, 'Job', @p2)", bare, Db.Unique("J"), jobMail);
			Assert.Contains(a.FetchGridData(false, "All").Rows.Cast<DataRow>(), r => r["Email1"].ToString().Trim() == jobMail);

			// Unreachable server: InsertData on a new object is expected to return false.
			Assert.False(new Address { Connection = Db.Down(), Address11 = "1 Down Street", UserID = 1 }.InsertData());
			// After a's own successful save, UpdateData through a dead connection is also expected
			// to return false.
			a.Connection = Db.Down();
			Assert.False(a.UpdateData());
		}

		[Fact]
		public void LockIsPerAddress()
		{
			var a = new Address { Connection = Db.Open(), Address11 = Db.Unique("Lane "), UserID = 1 };
			Assert.True(a.InsertData());
			var b = new Address { Connection = Db.Open(), Address11 = Db.Unique("Lane "), UserID = 1 };
			Assert.True(b.InsertData());
			Assert.True(a.SetLock(), a.ErrorMsg);
			var other = new Address { Connection = Db.Open(), ID = a.ID, UserID = 2 };
			// A second user is refused the lock on a's address.
			Assert.False(other.SetLock());
			other.ID = b.ID;
			// The same second user can lock a different address, so the lock is held per ID.
			Assert.True(other.SetLock(), other.ErrorMsg);
			Assert.True(other.ReleaseLock());
			Assert.True(a.ReleaseLock());
		}
	}

	public class ContactNameTests
	{
		internal static NameMaster NewName(string name)
		{
			// FirstName is fixed here so that NameMasterMaintainAndLock can check it after a
			// fetch. The insert is asserted so that a failure shows ErrorMsg.
			var n = new NameMaster { Connection = Db.Open(), Name = name, FirstName = "Ann", UserID = 1 };
			Assert.True(n.InsertData(), n.ErrorMsg);
			return n;
		}

		[Fact]
		public void ContactKeepsClientInStepAndDeletesItsName()
		{
			var n = NewName(Db.Unique("Ann "));
			// The client starts with all contact slots at 0.
			int client = Db.Insert("INSERT INTO Client (Code, NameID, Contact1ID, Contact2ID) VALUES (@p0, 0, 0, 0)", Db.Unique("CL"));
			var addr = new Address { Connection = Db.Open(), Address11 = Db.Unique("Quay "), UserID = 1 };
			Assert.True(addr.InsertData());
			var c = new Contacts { Connection = Db.Open(), Type = "Client", RefID = client, NameID = n.ID, Name = n.Name, AddrID1 = addr.ID, ContactType = "Director", Position = "CEO" };
			Assert.True(c.InsertData(), c.ErrorMsg);
			// UpdateData after InsertData is expected to write the contact's ID and name into the
			// client's first free slot, Contact1ID and Contact1.
			Assert.True(c.UpdateData(), c.ErrorMsg);
			Assert.Equal(c.ID, Convert.ToInt32(Db.Scalar("SELECT Contact1ID FROM Client WHERE ID=@p0", client)));
			Assert.Equal(n.Name, Db.Scalar("SELECT Contact1 FROM Client WHERE ID=@p0", client).ToString().Trim());
			// With 0 as the last argument, c counts as a duplicate of itself. Passing c.ID
			// excludes c, as when an existing contact is edited.
			Assert.True(c.IsDuplicateContactName("Client", client, "Director", n.ID, 0));
			Assert.False(c.IsDuplicateContactName("Client", client, "Director", n.ID, c.ID));
			var r = new Contacts { Connection = Db.Open(), ID = c.ID, Type = "Client" };
			// Deleting the contact by ID and Type is expected to remove its Contact row, its Name
			// row and its address in AddrID1.
			Assert.True(r.DeleteData(), r.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM Contact WHERE ID=@p0", c.ID));
			Assert.Null(Db.Scalar("SELECT ID FROM Name WHERE ID=@p0", n.ID));
			Assert.Null(Db.Scalar("SELECT ID FROM Address WHERE ID=@p0", addr.ID));
		}

		[Fact]
		public void ContactFillsTheSlotsOfAClientWithoutContacts()
		{
			// Here the contact slots are left NULL instead of 0.
			int client = Db.Insert("INSERT INTO Client (Code, NameID) VALUES (@p0, 0)", Db.Unique("CL"));
			var first = NewName(Db.Unique("Cy "));
			var c = new Contacts { Connection = Db.Open(), Type = "Client", RefID = client, NameID = first.ID, Name = first.Name, ContactType = "Director" };
			Assert.True(c.InsertData(), c.ErrorMsg);
			Assert.True(c.UpdateData(), c.ErrorMsg);
			Assert.Equal(c.ID, Convert.ToInt32(Db.Scalar("SELECT Contact1ID FROM Client WHERE ID=@p0", client)));
			// Slot 2 is cleared to NULL explicitly. The next contact is expected to land there, so
			// NULL counts as an empty slot.
			Db.Scalar("UPDATE Client SET Contact2ID = NULL WHERE ID=@p0", client);
			var second = NewName(Db.Unique("Di "));
			var d = new Contacts { Connection = Db.Open(), Type = "Client", RefID = client, NameID = second.ID, Name = second.Name, ContactType = "Director" };
			Assert.True(d.InsertData(), d.ErrorMsg);
			Assert.True(d.UpdateData(), d.ErrorMsg);
			Assert.Equal(d.ID, Convert.ToInt32(Db.Scalar("SELECT Contact2ID FROM Client WHERE ID=@p0", client)));
		}

		[Fact]
		public void NameMasterMaintainAndLock()
		{
			var n = NewName(Db.Unique("Bob "));
			var r = new NameMaster { Connection = Db.Open(), ID = n.ID };
			Assert.True(r.FetchData(), r.ErrorMsg);
			Assert.Equal("Ann", r.FirstName.Trim());
			r.LastName = "Byrne"; r.UserID = 1;
			Assert.True(r.UpdateData(), r.ErrorMsg);
			Assert.Equal("Byrne", Db.Scalar("SELECT LastName FROM Name WHERE ID=@p0", n.ID).ToString().Trim());
			Assert.True(n.SetLock(), n.ErrorMsg);
			// A second user is refused while n holds the lock.
			Assert.False(new NameMaster { Connection = Db.Open(), ID = n.ID, UserID = 2 }.SetLock());
			Assert.True(n.ReleaseLock());
			// r is a separate object loaded by ID. Deleting through it removes the Name row.
			Assert.True(r.DeleteData(), r.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM Name WHERE ID=@p0", n.ID));
		}

		[Fact]
		public void NameMasterUnreachableServerGivesFalse()
		{
			// Unreachable server: insert, update and delete are expected to return false.
			Assert.False(new NameMaster { Connection = Db.Down(), Name = "Ann" }.InsertData());
			// the same after a save of its own was committed
			var n = NewName(Db.Unique("Cal "));
			n.Connection = Db.Down();
			Assert.False(n.UpdateData());
			Assert.False(n.DeleteData());
		}
	}

	public class ContactCategoryTests
	{
		[Fact]
		public void ClientCategoryAddRenameListDelete()
		{
			string d = Db.Unique("K");
			var c = new ClientCategory { Connection = Db.Open(), Description = d, UserID = 1 };
			Assert.True(c.InsertData(), c.ErrorMsg);
			// UpdateData gets the stored text in OldDescription and the new text in Description.
			c.OldDescription = d; c.Description = d + "B";
			Assert.True(c.UpdateData(), c.ErrorMsg);
			var box = new DevExpress.XtraEditors.CheckedListBoxControl();
			var ids = new System.Collections.ArrayList();
			// FetchData fills the list with descriptions and the ArrayList with IDs in the same
			// order, so an item's index in the box picks its ID.
			Assert.True(c.FetchData(box, ids));
			c.ID = Convert.ToInt32(ids[box.Items.IndexOf(d + "B")]);
			// With ID set, FetchData() is expected to return the description. The row carries
			// GroupID "CLNT".
			Assert.Equal(d + "B", c.FetchData());
			Assert.Equal("CLNT", Db.Scalar("SELECT GroupID FROM Category WHERE ID=@p0", c.ID).ToString().Trim());
			Assert.True(c.DeleteData(), c.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM Category WHERE ID=@p0", c.ID));
		}

		[Fact]
		public void StaffSupplierQualificationRefuseDuplicatesAndMissing()
		{
			string d = Db.Unique("K");
			var s = new StaffCategory { Connection = Db.Open(), Description = d, UserID = 1 };
			Assert.True(s.InsertData(), s.ErrorMsg);
			// A second insert of the same staff category is refused with the message below.
			Assert.False(s.InsertData());
			Assert.Equal("This category already exists", s.ErrorMsg);
			var p = new SupplierCategory { Connection = Db.Open(), Description = d, UserID = 1 };
			// A supplier category with the same text as the staff category is accepted, so
			// duplicates are checked within one kind.
			Assert.True(p.InsertData(), p.ErrorMsg);
			Assert.True(p.DeleteData(), p.ErrorMsg);
			// Deleting the same category again fails with "Category not Found".
			Assert.False(p.DeleteData());
			Assert.Equal("Category not Found", p.ErrorMsg);
			Assert.True(s.DeleteData(), s.ErrorMsg);
			var q = new Qualification { Connection = Db.Open(), Description = d, UserID = 1 };
			Assert.True(q.InsertData(), q.ErrorMsg);
			Assert.False(q.InsertData());
			Assert.Equal("This qualification already exists", q.ErrorMsg);
			q.OldDescription = d; q.Description = d + "Q";
			Assert.True(q.UpdateData(), q.ErrorMsg);
			Assert.True(q.DeleteData(), q.ErrorMsg);
			// An empty description is refused.
			Assert.False(new Qualification { Connection = Db.Open(), Description = "" }.InsertData());
		}
	}

	public class StaffLockTests
	{
		[Fact]
		public void StaffLocksCodesAndDiaryFilter()
		{
			string pre = Db.Unique("S");
			int id = AddressTests.NewStaff(pre + "41");
			AddressTests.NewStaff(pre + "9");
			var st = new Staff { Connection = Db.Open(), ID = id, LastChangedBy = id };
			// The expected "41" rather than "9" shows that the numbers after the prefix are
			// compared as numbers, not as text.
			Assert.Equal("41", st.GetUniqueNumber(pre));
			Assert.True(st.SetLock(), st.ErrorMsg);
			// LastChangedBy names the user, so id + 1 is another user. The refusal names the
			// holder by its staff Name.
			var other = new Staff { Connection = Db.Open(), ID = id, LastChangedBy = id + 1 };
			Assert.False(other.SetLock());
			Assert.Contains("Staff " + pre + "41", other.ErrorMsg);
			Assert.True(st.ReleaseLock());
			// A UserLock row keyed "LS:" plus the staff ID from another machine stands for a logon
			// elsewhere. SetLogonUserLock is then refused, and the message names that machine.
			Db.Scalar("INSERT INTO UserLock (LockItem, UserID, MachineName) VALUES (@p0, @p1, 'PC9')", "LS:" + id, id);
			Assert.False(st.SetLogonUserLock());
			Assert.Contains("has already logged on\nfrom Machine : PC9", st.ErrorMsg);
			Db.Scalar("DELETE FROM UserLock WHERE LockItem=@p0", "LS:" + id);
			// Once that row is gone, the logon lock is granted and released.
			Assert.True(st.SetLogonUserLock(), st.ErrorMsg);
			Assert.True(st.ReleaseLogonUserLock());
			Assert.Equal(id.ToString(), st.StaffIDforAllStaffDiary(id, "Staffwise"));
			// An ID with no staff row gives an empty string.
			Assert.Equal("", st.StaffIDforAllStaffDiary(int.MaxValue, "Staffwise"));
			// DeptID and OfficeID are set to the staff ID only to give a distinctive value to read
			// back.
			Db.Scalar("UPDATE Staff SET DeptID=@p1, OfficeID=@p1 WHERE ID=@p0", id, id);
			Assert.True(st.FetchDeptandOfficeID());
			Assert.Equal(id, st.DeptID);
		}

		[Fact]
		public void ActiveStaffCountAndVersionRecord()
		{
			var st = new Staff { Connection = Db.Open() };
			// The count is taken before the new staff member is added, so other active staff in
			// the database do not affect the comparison.
			int before = st.ActiveStaff();
			object status = Db.Scalar("SELECT MIN(ID) FROM StaffStatus WHERE Description='Active'")
				?? Db.Scalar("INSERT INTO StaffStatus (Description) VALUES ('Active') SELECT @@IDENTITY");
			int id = AddressTests.NewStaff(Db.Unique("A"));
			Db.Scalar("UPDATE Staff SET StatusID=@p1 WHERE ID=@p0", id, Convert.ToInt32(status));
			Assert.True(st.ActiveStaff() > before);

			var lk = new UserLock { Connection = Db.Open() };
			st.ID = id; st.Version1 = "9.1"; st.Version2 = Db.Unique("v");
			// SetApplicationVersion is expected to record the versions against the machine name
			// that UserLock.GetMachineName returns.
			st.SetApplicationVersion();
			Assert.True(lk.IsExist());
			Assert.Equal(st.Version2, Db.Scalar("SELECT Version2 FROM ApplicationVersion WHERE MachineName=@p0", lk.GetMachineName()).ToString().Trim());
		}

		[Fact]
		public void UserLockAdminDatabaseLockAndBatchProbes()
		{
			long uno = JobTests.NewRef();
			var mine = new UserLock { Connection = Db.Open(), UserID = 1, LockCode = "CA", LockUNO = uno };
			Assert.True(mine.Insertlock(), mine.ErrorMsg);
			// A second Insertlock of the same item by the same user also succeeds.
			Assert.True(mine.Insertlock());
			Assert.True(mine.CheckIfItemAlreadyLockedBySameUser());
			// The lock item is stored as the lock code, a colon and LockUNO.
			Assert.Contains(new UserLock { Connection = Db.Open() }.FetchGridData().Rows.Cast<DataRow>(), r => r["LockItem"].ToString().Trim() == "CA:" + uno);

			var db = new UserLock { Connection = Db.Open(), UserID = 2, LockCode = "DL", LockUNO = 2 };
			// While mine holds a lock, locking the whole database is refused.
			Assert.False(db.LockTotalDatabase());
			Assert.Contains("more than one user", db.ErrorMsg);

			int batch = JobTests.NewRef();
			// A WIP row ties the locked client number uno to a batch. User 2 then finds the batch
			// blocked, while mine, the lock's own user, does not.
			Db.Scalar("INSERT INTO WIP (ClientID, BatchID, TranType, StaffID, YrPrefix) VALUES (@p0, @p1, 'Time', 0, 0)", (int)uno, batch);
			var probe = new UserLock { Connection = Db.Open(), UserID = 2 };
			Assert.True(probe.IsWIPBatchLockedForAlloc("Time", batch));
			Assert.Contains("a Client of this Batch", probe.ErrorMsg);
			Assert.False(mine.IsWIPBatchLockedForAlloc("Time", batch));
			Assert.True(mine.CheckIfItemAlreadyLockedBySameUser());
			Assert.True(mine.Releaselock());
			// After the release, user 2's probe is no longer blocked.
			Assert.False(probe.IsWIPBatchLockedForAlloc("Time", batch, (int)uno));
			Assert.False(probe.IsWIPLockedForEdit((int)uno));
			// DeleteData removes a lock by machine name and item, and returns true even after the
			// release above.
			Assert.True(new UserLock { Connection = Db.Open() }.DeleteData(mine.GetMachineName(), "CA:" + uno));
			var down = new UserLock { Connection = Db.Down(), UserID = 2 };
			// || stops at the first true, so every one of these calls must return false for the
			// assertion to pass.
			Assert.False(down.LockTotalDatabase() || down.IsExist() || down.InsertApplicationVersion());
		}
	}

	public class MailLookupTests
	{
		[Fact]
		public void MailAccountsAndDefault()
		{
			int staff = JobTests.NewRef();
			var a = new MailSettings { Connection = Db.Open(), StaffID = staff, AccountName = "Work", Email = "a@x.ie", SMTPServer = "127.0.0.1", SMTPPort = 25, OutSSL = "None" };
			// InsertData returns the new row's ID, or a value not above 0 when it fails.
			int ida = a.InsertData();
			Assert.True(ida > 0, a.ErrorMsg);
			var b = new MailSettings { Connection = Db.Open(), StaffID = staff, AccountName = "Home", Email = "b@x.ie", IsDefault = true, OutSSL = "None" };
			int idb = b.InsertData();
			Assert.True(idb > ida, b.ErrorMsg);
			// RecordCount counts the accounts of a's StaffID, which are the two just added.
			Assert.Equal(2, a.RecordCount());
			var r = new MailSettings { Connection = Db.Open(), ID = ida };
			Assert.True(r.FetchData(), r.ErrorMsg);
			Assert.False(r.IsDefault);
			Assert.Equal("127.0.0.1", r.SMTPServer);
			Assert.Equal(25, r.SMTPPort);
			r.ID = ida; r.StaffID = staff;
			// SetAsDefault is expected to store "Yes" on this account and "No" on the staff
			// member's other account, which was inserted as the default.
			Assert.True(r.SetAsDefault(), r.ErrorMsg);
			Assert.Equal("Yes", Db.Scalar("SELECT IsDefault FROM MailSettings WHERE ID=@p0", ida).ToString().Trim());
			Assert.Equal("No", Db.Scalar("SELECT IsDefault FROM MailSettings WHERE ID=@p0", idb).ToString().Trim());
			// GetFirstID is expected to return ida, which is both the older account and now the
			// default.
			Assert.Equal(ida, new MailSettings { Connection = Db.Open(), StaffID = staff }.GetFirstID());
			var down = new MailSettings { Connection = Db.Down(), ID = ida, StaffID = staff, OutSSL = "None" };
			// Unreachable server: every write is expected to return false, both on a fresh object
			// and on one that was fetched successfully before.
			Assert.False(down.UpdateData() || down.SetAsDefault() || down.DeleteData() || down.DeleteData(staff));
			r.Connection = Db.Down();
			Assert.False(r.UpdateData() || r.SetAsDefault() || r.DeleteData() || r.DeleteData(staff));
			// DeleteData(staff) is expected to remove all of that staff member's accounts.
			Assert.True(a.DeleteData(staff));
			Assert.Equal(0, a.RecordCount());
		}

		[Fact]
		public void SkypeIdFindsStaffThenClient()
		{
			string sk = Db.Unique("sk");
			Db.Scalar("INSERT INTO Client (Code, SkypeID) VALUES (@p0, @p0)", sk);
			var s = new SkypeInvoke { ConnectionString = Db.ConnectionString, SkypeID = sk };
			string type = ""; int id = 0; string name = "";
			// With only a client holding the Skype ID, the lookup reports Client.
			Assert.True(s.GetID(ref type, ref id, ref name));
			Assert.Equal("Client", type);
			Db.Scalar("INSERT INTO Staff (Code, Name, SkypeID) VALUES (@p0, @p0, @p0)", sk);
			// Once a staff row has the same ID, Staff is reported, so staff are matched before
			// clients.
			Assert.True(s.GetID(ref type, ref id, ref name));
			Assert.Equal("Staff", type);
			s.SkypeID = Db.Unique("none");
			Assert.False(s.GetID(ref type, ref id, ref name));
		}

		[Fact]
		public void FolderTreeWithReferenceChecks()
		{
			int refID = JobTests.NewRef();
			var f = new FolderInfo { ConnStr = Db.ConnectionString };
			// Parent 0 makes this a top-level folder. The duplicate check then finds the same name
			// at the same level.
			Assert.True(f.InsertNewFolderInfoToDBase("Tax", 0, "Client", refID, 0));
			Assert.True(f.CheckForDuplicateNode("Tax", 0, "Client", refID));
			DataTable t = f.FetchClientFolderInfo(refID, "Client", 0);
			int top = Convert.ToInt32(t.Select("RefID=" + refID)[0]["FolderID"]);
			Assert.True(f.InsertNewFolderInfoToDBase("2024", top, "Client", refID, 0));
			int child = Convert.ToInt32(f.FetchClientFolderInfo(refID, "Client", 0).Select("ParentFolderID=" + top)[0]["FolderID"]);
			// CheckFolderReferences is expected to list the folder and its child as
			// comma-separated IDs, "top,child".
			Assert.Equal(top + "," + child, f.CheckFolderReferences(top, "Client", refID));
			Assert.True(f.UpdateFolderNameAndDeptIDToDBase("Taxes", 0, "Client", refID, 0, top));
			Db.Scalar("INSERT INTO Task (FolderID) VALUES (@p0)", child);
			// A task filed in the child blocks deleting the parent. Once the task is gone, the
			// parent is deletable.
			Assert.False(f.IsFolderDeletable(top, "Client", refID));
			Db.Scalar("DELETE FROM Task WHERE FolderID=@p0", child);
			Assert.True(f.IsFolderDeletable(top, "Client", refID));
			Assert.True(f.DeleteFolder(top, "Client", refID));
			Assert.Empty(f.FetchClientFolderInfo(refID, "Client", 0).Select("RefID=" + refID));
		}

		[Fact]
		public void StandardLookupMaintainFillAndLock()
		{
			string c = Db.Unique("Land");
			var l = new StandardLookup { Connection = Db.Open(), TableName = "Country", FieldName = "Description", Item = c, UserID = 1 };
			// TableName and FieldName choose where Item is stored. GetID finds the row by Item.
			Assert.True(l.InsertData(), l.ErrorMsg);
			l.ID = l.GetID();
			Assert.True(l.ID > 0, l.ErrorMsg);
			var addr = new Address { Connection = Db.Open(), Address11 = "x", Country1 = c, UserID = 1 };
			Assert.True(addr.InsertData());
			l.OldItem = c; l.Item = c + "X";
			// Renaming from OldItem to Item is expected to carry the new text into
			// Address.Country1 as well.
			Assert.True(l.UpdateData(), l.ErrorMsg);
			Assert.Equal(c + "X", Db.Scalar("SELECT Country1 FROM Address WHERE ID=@p0", addr.ID).ToString().Trim());
			Assert.Equal(c + "X", new StandardLookup { Connection = Db.Open(), TableName = "Country", ID = l.ID }.GetDescription().Trim());
			var box = new System.Windows.Forms.ComboBox();
			Assert.True(new StandardLookup { Connection = Db.Open(), TableName = "Country" }.FetchData(box));
			Assert.Contains(c + "X", box.Items.Cast<object>().Select(o => o.ToString().Trim()));
			var chk = new DevExpress.XtraEditors.CheckedListBoxControl();
			// With Item set, the checked list is expected to hold only that one entry.
			Assert.True(new StandardLookup { Connection = Db.Open(), TableName = "Country", Item = c + "X" }.FetchData(chk));
			Assert.Equal(c + "X", chk.Items.Cast<object>().Single().ToString().Trim());
			Assert.True(new StandardLookup { Connection = Db.Open(), TableName = "Category", Item = c + "D", CategoryType = c, UserID = 1 }.InsertData());
			var cbox = new System.Windows.Forms.ComboBox(); var cchk = new DevExpress.XtraEditors.CheckedListBoxControl();
			// For Category, both fills are filtered by CategoryType, so each control holds just
			// the one item.
			Assert.True(new StandardLookup { Connection = Db.Open(), TableName = "Category", CategoryType = c }.FetchData(cbox));
			Assert.True(new StandardLookup { Connection = Db.Open(), TableName = "Category", CategoryType = c }.FetchData(cchk));
			Assert.Equal(c + "D", cbox.Items.Cast<object>().Single().ToString().Trim());
			Assert.Equal(c + "D", cchk.Items.Cast<object>().Single().ToString().Trim());
			int partner = NsFx.Staff(), manager = Db.Insert("INSERT INTO Staff(Code, Name, StaffType, PartnerID) VALUES(@p0, 'Max', 'Manager', @p1)", Db.Unique("M"), partner);
			// The reader is expected to return the manager's partner ID. The using block disposes
			// the reader.
			using (var rdr = new StandardLookup { Connection = Db.Open(), TableName = "Staff" }.FetchData("Partner", manager))
				Assert.Equal(partner, rdr.Read() ? Convert.ToInt32(rdr["ID"]) : 0);
			Assert.False(new StandardLookup { Connection = Db.Down(), TableName = "Country", Item = c }.InsertData());
			int cl = Db.Insert("INSERT INTO Name (Name) VALUES (@p0)", c);
			cl = Db.Insert("INSERT INTO Client (Code, NameID) VALUES (@p0, @p1)", c, cl);
			// The Client insert has no name column. The name is expected to come from the Name row
			// that NameID points to.
			Assert.Equal(c, new StandardLookup { Connection = Db.Open(), TableName = "Client", FieldName = "Name", ID = cl }.GetString().Trim());

			Assert.True(l.SetLock(), l.ErrorMsg);
			var other = new StandardLookup { Connection = Db.Open(), TableName = "Country", ID = l.ID, UserID = 2 };
			Assert.False(other.SetLock());
			other.TableName = "County";
			// The same ID in County is free, so the lock is keyed by table as well as ID.
			Assert.True(other.SetLock(), other.ErrorMsg);
			other.ReleaseLock(); l.ReleaseLock();
			Assert.True(l.DeleteData(), l.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT ID FROM Country WHERE ID=@p0", l.ID));
		}
	}

	public class StaffHistoryTests
	{
		[Fact]
		public void PartnerHistoryClosesPreviousPeriod()
		{
			int client = JobTests.NewRef();
			int p1 = AddressTests.NewStaff(Db.Unique("P")), p2 = AddressTests.NewStaff(Db.Unique("P"));
			var h = new PartnerManagerHistory { ConnectionString = Db.ConnectionString, RefID = client, RefType = "Client", StaffType = "Partner", StaffID = p1, FromDate = new DateTime(2024, 1, 1), UserID = 1 };
			// InsertData(true) returns the new history ID.
			int first = h.InsertData(true);
			Assert.True(first > 0);
			var h2 = new PartnerManagerHistory { ConnectionString = Db.ConnectionString, RefID = client, RefType = "Client", StaffType = "Partner", StaffID = p2, FromDate = new DateTime(2025, 3, 10), UserID = 1 };
			Assert.True(h2.InsertData(true) > first);
			var r = new PartnerManagerHistory { ConnectionString = Db.ConnectionString };
			Assert.True(r.FetchData(first));
			// The second partner's period is expected to close the first one on the day before the
			// second's FromDate.
			Assert.Equal(new DateTime(2025, 3, 9), r.ToDate);
			DataTable t = r.FetchGridData(client, "Client", "Partner");
			Assert.Equal(2, t.Rows.Count);
			// The grid is expected to list the newest period first.
			Assert.Equal("Staff " + Db.Scalar("SELECT Code FROM Staff WHERE ID=@p0", p2).ToString().Trim(), t.Rows[0]["StaffName"].ToString().Trim());
			// Deleting the first period leaves one row, and fetching it then fails.
			Assert.True(r.DeletData(first));
			Assert.Single(r.FetchGridData(client, "Client", "Partner").Rows);
			Assert.False(r.FetchData(first));
		}

		[Fact]
		public void TrainingRecordsOfClient()
		{
			int client = JobTests.NewRef();
			int course = Db.Insert("INSERT INTO Course (Description) VALUES ('Payroll')");
			var t = new TrainingRegister { Connection = Db.Open(), ClientID = client, CourseID = course, StaffID = AddressTests.NewStaff(Db.Unique("T")), TrainingDate = new DateTime(2025, 5, 6), CreatedByID = 1 };
			Assert.True(t.InsertData());
			DataTable g = t.FetchGridData(client);
			Assert.Equal("Payroll", g.Rows.Cast<DataRow>().Single()["CourseName"].ToString().Trim());
			var r = new TrainingRegister { Connection = Db.Open(), ID = t.ID };
			// FetchGridDataIndividual loads the record by ID into the object's properties.
			r.FetchGridDataIndividual();
			Assert.Equal(new DateTime(2025, 5, 6), r.TrainingDate);
			r.TrainingDate = new DateTime(2025, 6, 1);
			Assert.True(r.UpdateData());
			Assert.Equal(new DateTime(2025, 6, 1), Convert.ToDateTime(Db.Scalar("SELECT TrainingDate FROM TrainingRegister WHERE ID=@p0", t.ID)));
			Db.Scalar("DELETE FROM Course WHERE ID=@p0", course);
			var gone = new TrainingRegister { Connection = Db.Open(), ID = t.ID };
			// With its course deleted, the record is still expected to load its staff and date.
			gone.FetchGridDataIndividual();
			Assert.Equal(t.StaffID, gone.StaffID);
			Assert.Equal(new DateTime(2025, 6, 1), gone.TrainingDate);
			Assert.True(r.DeleteData());
			Assert.Empty(t.FetchGridData(client).Rows);
		}

		[Fact]
		public void RemindersPollSnoozeAndDismiss()
		{
			int staff = AddressTests.NewStaff(Db.Unique("T"));
			DateTime due = new DateTime(2030, 1, 2, 9, 30, 0);
			int task = Db.Insert("INSERT INTO Task (StaffID, TaskDesc, TaskRemind, RemindTime, Status) VALUES (@p0, 'Call bank', 'Yes', @p1, 'Yes')", staff, due);
			var rd = new ReminderData { Connection = Db.Open(), ConnStr = Db.ConnectionString };
			// A poll 20 seconds after the due time returns the task, and a poll a minute after
			// does not.
			Assert.Equal(task, Convert.ToInt32(rd.FetchReminder(staff, due.AddSeconds(20)).Rows.Cast<DataRow>().Single()["ID"]));
			Assert.Empty(rd.FetchReminder(staff, due.AddMinutes(1)).Rows);
			// A "10 minutes" snooze is expected to set SnoozeDateTime about ten minutes from now.
			// The task is then due again at that time and not before it.
			rd.UpdateSnoozeDateTimeStatus(task, "10 minutes", false);
			DateTime snooze = Convert.ToDateTime(Db.Scalar("SELECT SnoozeDateTime FROM Task WHERE ID=@p0", task));
			Assert.InRange(snooze, DateTime.Now.AddMinutes(9), DateTime.Now.AddMinutes(11));
			Assert.Empty(rd.FetchReminder(staff, snooze.AddMinutes(-1)).Rows);
			Assert.Single(rd.FetchReminder(staff, snooze).Rows);
			Assert.Equal("Yes", rd.CheckSnoozeStatus(task).Trim());
			// An empty period with true dismisses the reminder, so it is not returned even years
			// later.
			rd.UpdateSnoozeDateTimeStatus(task, "", true);
			Assert.Empty(rd.FetchReminder(staff, snooze.AddYears(5)).Rows);
			rd.UpdateStatus(task);
			Assert.True(rd.UpdateReminderShown(task));
			Assert.False(new ReminderData { ConnStr = Db.Down().ConnectionString }.UpdateReminderShown(task));
			// Status is expected to read "No" after UpdateStatus.
			Assert.Equal("No", Db.Scalar("SELECT Status FROM Task WHERE ID=@p0", task).ToString().Trim());
			Assert.Equal(staff, Convert.ToInt32(rd.FetchNewHolidaysForApproval(staff, "Partner", task).Rows[0]["StaffID"]));
			rd.UpdateHolApprovSnoozeDateTimeStatus(task, "1 day", false);
			Assert.InRange(Convert.ToDateTime(Db.Scalar("SELECT HolApprovSnoozeDateTime FROM Task WHERE ID=@p0", task)), DateTime.Now.AddHours(23), DateTime.Now.AddHours(25));
			int comm = Db.Insert("INSERT INTO Communication (AssignToID) VALUES (@p0)", staff);
			rd.UpdateSnoozeDateTimeStatusForFollowUp(comm, staff, "2 hours", false);
			Assert.Equal("Yes", Db.Scalar("SELECT SnoozeStatus FROM Communication WHERE ID=@p0", comm).ToString().Trim());
			int quote = Db.Insert("INSERT INTO Quote (ClientID) VALUES (0)");
			rd.UpdateSnoozeDateTimeStatusForQuotes(quote, "", true);
			// Dismissing a quote's reminder stores this fixed far-off time, so it never comes due.
			Assert.Equal(new DateTime(9999, 12, 31, 23, 59, 59), Convert.ToDateTime(Db.Scalar("SELECT SnoozeDateTime FROM Quote WHERE ID=@p0", quote)));
		}

		[Fact]
		public void OtherInfoFieldColumnValuesAndLock()
		{
			string desc = Db.Unique("Colour");
			var oi = new OtherInfo { Connection = Db.Open(), OtherInfoFor = "Client", FieldDesc = desc, FieldType = "Text", FieldSize = 40, UserID = 1 };
			Assert.True(oi.InsertData(), oi.ErrorMsg);
			// A second definition with the same description for clients is refused.
			Assert.False(new OtherInfo { Connection = Db.Open(), OtherInfoFor = "Client", FieldDesc = desc, FieldType = "Text" }.InsertData());
			// GetOtherInfoFieldName gives the column in ClientOtherInfo that holds the field.
			string field = oi.GetOtherInfoFieldName(desc).Trim();
			int client = JobTests.NewRef();
			Assert.True(oi.InsertClientOtherInfoData(client, field, "Text", "Blue"), oi.ErrorMsg);
			Assert.True(oi.InsertClientOtherInfoData(client, field, "Text", "Red"), oi.ErrorMsg);
			// Saving the same client twice keeps one row with the later value.
			Assert.Equal("Red", Db.Scalar("SELECT " + field + " FROM ClientOtherInfo WHERE ClientID=@p0", client).ToString().Trim());
			var d = new OtherInfo { Connection = Db.Open(), OtherInfoFor = "Client", UserID = 1, ID = Convert.ToInt32(Db.Scalar("SELECT ID FROM ClientOtherInfoDef WHERE FieldDesc=@p0", desc)) };
			Assert.True(d.SetLock(), d.ErrorMsg);
			Assert.False(new OtherInfo { Connection = Db.Open(), OtherInfoFor = "Client", UserID = 2, ID = d.ID }.SetLock());
			d.ReleaseLock();
			Assert.True(d.DeleteData(), d.ErrorMsg);
			// Deleting the definition is expected to drop its column, so selecting the column then
			// throws.
			Assert.Throws<System.Data.SqlClient.SqlException>(() => Db.Scalar("SELECT " + field + " FROM ClientOtherInfo"));
			foreach (string who in new[] { "Staff", "Supp" })
			{
				// Definitions are kept per kind. "Supplier" is stored in the table with the "Supp"
				// prefix.
				var s = new OtherInfo { Connection = Db.Open(), OtherInfoFor = who == "Supp" ? "Supplier" : who, FieldDesc = desc, FieldType = "Text", FieldSize = 40, UserID = 1 };
				Assert.True(s.InsertData(), s.ErrorMsg);
				s.ID = Convert.ToInt32(Db.Scalar("SELECT ID FROM " + who + "OtherInfoDef WHERE FieldDesc=@p0", desc));
				Assert.True(s.DeleteData(), s.ErrorMsg);
			}
		}

		[Fact]
		public void OtherInfoYesNoAndFailedSaves()
		{
			string type = Db.Unique("T");
			var oi = new OtherInfo { Connection = Db.Open(), OtherInfoFor = "Client", FieldDesc = Db.Unique("Vip"), FieldType = "Yes/No", ApplicableFor = type, UserID = 1 };
			Assert.True(oi.InsertData(), oi.ErrorMsg);
			string field = oi.GetOtherInfoFieldName(oi.FieldDesc).Trim();
			int one = Db.Insert("INSERT INTO Client (Code, NameID, ClientType) VALUES (@p0, @p1, @p2)", Db.Unique("C"), ContactNameTests.NewName(Db.Unique("One ")).ID, type);
			int two = Db.Insert("INSERT INTO Client (Code, NameID, ClientType) VALUES (@p0, @p1, @p2)", Db.Unique("C"), ContactNameTests.NewName(Db.Unique("Two ")).ID, type);
			// the single-field save writes Yes, the row save writes Y: both grids tick both
			Assert.True(oi.InsertClientOtherInfoData(one, field, "Yes/No", "True"), oi.ErrorMsg);
			var t = new DataTable();
			t.Columns.Add(field);
			Assert.True(oi.InsertClientOtherInfoData(two, t.Rows.Add("True"), type), oi.ErrorMsg);
			Assert.Equal(new object[] { true, true }, oi.FetchClientGridData(field, "Yes/No", "", 0, type).Rows.Cast<DataRow>().Select(r => r["DummyField"]));
			Assert.Equal(new object[] { true, true }, oi.FetchAllGridData(type).Rows.Cast<DataRow>().Select(r => r[field]));
			// a number too big for its field is refused, on a client's row and on a new one
			var n = new OtherInfo { Connection = Db.Open(), OtherInfoFor = "Client", FieldDesc = Db.Unique("Staff count"), FieldType = "Number", UserID = 1 };
			Assert.True(n.InsertData(), n.ErrorMsg);
			string number = n.GetOtherInfoFieldName(n.FieldDesc).Trim();
			Assert.True(n.InsertClientOtherInfoData(one, number, "Number", "123456789012345"), n.ErrorMsg);
			Assert.False(n.InsertClientOtherInfoData(one, number, "Number", "12345678901234567890"));
			// The same oversized value is refused for a client that has no row yet.
			Assert.False(n.InsertClientOtherInfoData(JobTests.NewRef(), number, "Number", "12345678901234567890"));
			// decimals the stored value cannot take keep the definition and say so
			n.ID = Convert.ToInt32(Db.Scalar("SELECT ID FROM ClientOtherInfoDef WHERE FieldDesc=@p0", n.FieldDesc));
			n.FieldDec = 4;
			Assert.False(n.UpdateData());
			Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT FieldDec FROM ClientOtherInfoDef WHERE ID=@p0", n.ID)));
			foreach (string desc in new[] { oi.FieldDesc, n.FieldDesc })
			{
				var d = new OtherInfo { Connection = Db.Open(), OtherInfoFor = "Client", UserID = 1, ID = Convert.ToInt32(Db.Scalar("SELECT ID FROM ClientOtherInfoDef WHERE FieldDesc=@p0", desc)) };
				Assert.True(d.DeleteData(), d.ErrorMsg);
			}
		}

		[Fact]
		public void CampaignDocsAttendeesAndDeleteCheck()
		{
			var n = ContactNameTests.NewName(Db.Unique("Att "));
			int client = JobTests.NewRef();
			var ct = new Contacts { Connection = Db.Open(), Type = "Client", RefID = client, NameID = n.ID, Name = n.Name };
			Assert.True(ct.InsertData(), ct.ErrorMsg);
			var c = new clsCampaign { Connection = Db.Open(), CampName = Db.Unique("Spring "), UserID = 1 };
			// GenerateID fills RefID. Documents are first saved under that number as the campaign
			// ID.
			c.GenerateID();
			c.ID = c.RefID; c.Document = "Brochure"; c.DocumentFile = "b.pdf";
			Assert.True(c.InsertData("CampaignDoc"), c.ErrorMsg);
			Assert.True(c.InsertData("Campaign"), c.ErrorMsg);
			c.ID = c.GetCampID();
			// UpdateCampainID is expected to move the documents to the campaign's real ID, as the
			// query below shows.
			Assert.True(c.UpdateCampainID(), c.ErrorMsg);
			Assert.Equal(c.ID, Convert.ToInt32(Db.Scalar("SELECT CampaignID FROM CampaignDoc WHERE CampaignID=@p0", c.ID)));
			c.ClientID = client; c.AttendeeName = n.Name; c.AttendeeStatus = "Invited";
			Assert.True(c.InsertData("CampaignAttendees"), c.ErrorMsg);
			// The attendee is expected to be matched by client and name to the contact made above.
			Assert.Equal(ct.ID, Convert.ToInt32(Db.Scalar("SELECT ContactID FROM CampaignAttendees WHERE CampaignID=@p0", c.ID)));
			Assert.False(c.IsTransactionExist());
			Db.Scalar("INSERT INTO Communication (CampaignID) VALUES (@p0)", c.ID);
			// Once a communication refers to the campaign, IsTransactionExist is true and
			// ValidationMessage names Communications.
			Assert.True(c.IsTransactionExist());
			Assert.Contains("Communications", c.ValidationMessage);
			Db.Scalar("DELETE FROM Communication WHERE CampaignID=@p0", c.ID);
			Assert.True(c.DeleteData(), c.ErrorMsg);
			Assert.Null(Db.Scalar("SELECT CampaignID FROM CampaignAttendees WHERE CampaignID=@p0", c.ID));
			// After the delete, GetCampID finds no campaign and returns 0.
			Assert.Equal(0, c.GetCampID());
			var down = new clsCampaign { Connection = Db.Down() };
			// Unreachable server: every write is expected to return false.
			Assert.False(down.InsertData("Campaign") || down.UpdateData("Campaign") || down.DeleteCampaignDocData() || down.DeleteCampaignAttendeesData() || down.DeleteData());
		}
	}
}

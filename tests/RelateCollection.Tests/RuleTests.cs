/*
 * Checks how frmCheckPhoneDlg, opened from a collection label, splits a stored number into
 * country, city, local and extension by its separators, and how OK joins the parts back while
 * Cancel leaves the box alone.
 */
using System;
using Relate.Collection;
using Xunit;

namespace RelateCollection.Tests
{
	public class CheckPhoneRules
	{
		// Opens the check dialog from the collection's label, records the parts it split, and ends it with OK or Cancel.
		static string[] Check(CommunicationCollection comm, string strLabel, bool boolOk = true, Action<frmCheckPhoneDlg> edit = null)
		{
			string[] parts = null;
			Dialogs.WhenShown<frmCheckPhoneDlg>(dlg =>
			{
				parts = new[] { dlg.txtCountry.Text, dlg.txtCity.Text, dlg.txtLocal.Text, dlg.txtExtension.Text };
				// The edit runs after the parts are read, so the returned array shows the first
				// split and not the edits.
				edit?.Invoke(dlg);
				(boolOk ? dlg.btnOk : dlg.btnCancel).PerformClick();
			});
			Dialogs.ClickLabel(comm, strLabel);
			return parts;
		}

		[Fact]
		public void PhoneWithThreeSeparatorsFillsAllFourParts()
		{
			var comm = new CommunicationCollection { Phone1 = "1-212-555-0100" };
			Assert.Equal(new[] { "1", "212", "555", "0100" }, Check(comm, "lblPhone"));
			Assert.Equal("1 212 555 0100", comm.Phone1);
		}

		[Fact]
		public void OneSeparatorIsReadAsAreaAndLocal()
		{
			var comm = new CommunicationCollection { Fax = "212 5550100" };
			// One separator is expected to fill only city and local, leaving country and extension
			// empty.
			Assert.Equal(new[] { "", "212", "5550100", "" }, Check(comm, "lblFax"));
		}

		[Fact]
		public void FourSeparatorsKeepWholeNumberLocal()
		{
			string strNumber = "1 212 555 0100 22";
			var comm = new CommunicationCollection { Phone1 = strNumber };
			// Four separators are too many to split, so the whole number goes to local and OK
			// gives back the same string.
			Assert.Equal(new[] { "", "", strNumber, "" }, Check(comm, "lblPhone"));
			Assert.Equal(strNumber, comm.Phone1);
		}

		[Fact]
		public void CancelLeavesTheBox()
		{
			var comm = new CommunicationCollection { Phone1 = "44-20-7946" };
			// The edited local part is discarded on Cancel.
			Check(comm, "lblPhone", false, dlg => dlg.txtLocal.Text = "1111");
			Assert.Equal("44-20-7946", comm.Phone1);
		}

		[Fact]
		public void JoinedNumberIsCutTo50Characters()
		{
			string strLocal = new string('7', 44);
			var comm = new CommunicationCollection { Fax = "44-20-" + strLocal };
			Check(comm, "lblFax", true, dlg => dlg.txtExtension.Text = "12345");
			// The parts "44", "20" and 44 sevens joined with spaces make 6 + 44 = 50 characters.
			// The cut to 50 therefore drops the space and the extension "12345" entirely.
			Assert.Equal("44 20 " + strLocal, comm.Fax);
		}
	}
}

/*
 * Tests of the collection controls: each sets the control's properties or text, then raises a
 * label's click to open the control's modal dialog. Dialogs.WhenShown answers that dialog from a
 * timer, so the test thread is not blocked while the dialog is open. The assertions then read back
 * what the dialog copied to the control, or left alone.
 */
using System;
using Relate.Collection;
using Xunit;

namespace RelateCollection.Tests
{
	// Each test drives the controls as a hosting form uses them.
	public class JobTests
	{
		[Fact]
		public void CodeNameCollection_CodeAndDescription()
		{
			var cnc = new CodeNameCollection { Code = "ACME", Description = "Acme Trading Ltd" };
			// Text typed straight into txtCode is expected to come back through the Code property.
			cnc.txtCode.Text = "BETA";
			// One ReadOnly setting is expected to make both text boxes read-only.
			cnc.ReadOnly = true;
			Assert.Equal(new[] { "BETA", "Acme Trading Ltd" }, new[] { cnc.Code, cnc.Description });
			Assert.True(cnc.txtCode.ReadOnly && cnc.txtDescription.ReadOnly);
		}

		[Fact]
		public void CommunicationCollection_MoreDialogOkCopiesBack()
		{
			var comm = new CommunicationCollection { Phone1 = "020 7946 0000", Other1 = "old" };
			// The answer is registered before the click because the click does not return until
			// the modal dialog closes.
			Dialogs.WhenShown<frmPhoneDlg>(dlg =>
			{
				dlg.txtMobile2.Text = "07700 900123";
				dlg.txtOther1.Text = "Reception";
				dlg.txtWeb.Text = "www.acme.example";
				dlg.btnOk.PerformClick();
			});
			// OK is expected to copy the dialog's fields back, including web, which the main
			// control shows in its own txtWeb.
			Dialogs.ClickLabel(comm, "lbl_More");
			Assert.Equal(new[] { "07700 900123", "Reception", "www.acme.example" }, new[] { comm.Mobile2, comm.Other1, comm.txtWeb.Text });
		}

		[Fact]
		public void CommunicationCollection_MoreDialogCancelLeavesValues()
		{
			var comm = new CommunicationCollection { Email1 = "a@acme.example", SkypeID = "acme" };
			// Cancel is expected to discard what was typed in the dialog.
			Dialogs.WhenShown<frmPhoneDlg>(dlg => { dlg.txtEmail1.Text = "b@x"; dlg.txtSkypeID.Text = "x"; dlg.btnCancel.PerformClick(); });
			Dialogs.ClickLabel(comm, "lbl_More");
			Assert.Equal(new[] { "a@acme.example", "acme" }, new[] { comm.Email1, comm.SkypeID });
		}

		[Fact]
		public void CommunicationCollection_ReadOnly()
		{
			var comm = new CommunicationCollection { Fax = "020 7946 0999", ReadOnly = true };
			Assert.True(comm.txtFax.ReadOnly && comm.txtPhone.ReadOnly && comm.txtWeb.ReadOnly);
			bool[] shown = null;
			Dialogs.WhenShown<frmPhoneDlg>(dlg =>
			{
				// In read-only mode the dialog is expected to lock its fields, hide Cancel and put
				// OK where Cancel sits. Typing and OK still leave Fax unchanged.
				shown = new[] { dlg.txtFax.ReadOnly, dlg.txtOther2.ReadOnly, dlg.btnCancel.Visible, dlg.btnOk.Left == dlg.btnCancel.Left };
				dlg.txtFax.Text = "changed";
				dlg.btnOk.PerformClick();
			});
			Dialogs.ClickLabel(comm, "lbl_More");
			Assert.Equal(new[] { true, true, false, true }, shown);
			Assert.Equal("020 7946 0999", comm.Fax);
			comm.ReadOnly = false;
			Dialogs.WhenShown<frmPhoneDlg>(dlg =>
			{
				shown = new[] { dlg.txtFax.ReadOnly, dlg.btnCancel.Visible, dlg.btnOk.Left == dlg.btnCancel.Left };
				dlg.txtFax.Text = "changed";
				// Closing the dialog without a button is expected to leave the values alone, as
				// Cancel does.
				dlg.Close();
			});
			Dialogs.ClickLabel(comm, "lbl_More");
			Assert.Equal(new[] { false, true, false }, shown);
			Assert.Equal("020 7946 0999", comm.Fax);
		}

		[Fact]
		public void CheckPhone_MobileSplitAndJoined()
		{
			var comm = new CommunicationCollection { Mobile1 = "1-212-555-0100" };
			string[] parts = null;
			Dialogs.WhenShown<frmCheckPhoneDlg>(dlg =>
			{
				parts = new[] { dlg.txtCountry.Text, dlg.txtCity.Text, dlg.txtLocal.Text, dlg.txtExtension.Text };
				dlg.btnOk.PerformClick();
			});
			Dialogs.ClickLabel(comm, "lblMobile");
			// For the mobile label the first part is expected in country and the other three are
			// joined into local with no spaces. OK then joins the non-empty parts with one space.
			Assert.Equal(new[] { "1", "", "2125550100", "" }, parts);
			Assert.Equal("1 2125550100", comm.Mobile1);
		}
	}
}

using System;
using System.Windows.Forms;
using Relate.Collection;
using Relate.Controls;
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
			Assert.Equal(new[] { "", "212", "5550100", "" }, Check(comm, "lblFax"));
		}

		[Theory]
		[InlineData("2125550100")]
		[InlineData("1 212 555 0100 22")]
		public void NoneOrFourSeparatorsKeepWholeNumberLocal(string strNumber)
		{
			var comm = new CommunicationCollection { Phone1 = strNumber };
			Assert.Equal(new[] { "", "", strNumber, "" }, Check(comm, "lblPhone"));
			Assert.Equal(strNumber, comm.Phone1);
		}

		[Fact]
		public void CancelLeavesTheBox()
		{
			var comm = new CommunicationCollection { Phone1 = "44-20-7946" };
			Check(comm, "lblPhone", false, dlg => dlg.txtLocal.Text = "1111");
			Assert.Equal("44-20-7946", comm.Phone1);
		}

		[Fact]
		public void JoinedNumberIsCutTo50Characters()
		{
			string strLocal = new string('7', 44);
			var comm = new CommunicationCollection { Fax = "44-20-" + strLocal };
			Check(comm, "lblFax", true, dlg => dlg.txtExtension.Text = "12345");
			Assert.Equal("44 20 " + strLocal, comm.Fax);
		}
	}

	public class ControlRules
	{
		[Fact]
		public void CodeNameLayoutAndLength()
		{
			var cnc = new CodeNameCollection { InputFieldWidth = 120, InputMaxLength = 4 };
			Assert.Equal(new[] { 120, 124, 128, 4 }, new[] { cnc.txtCode.Width, cnc.txtDescription.Left, cnc.txtDescription.Width, cnc.txtCode.MaxLength });
			cnc.ReadOnly = true;
			cnc.ReadOnly = false;
			Assert.False(cnc.txtCode.ReadOnly);
		}

		[Fact]
		public void SeparationPlacesBoxesFromTheirLabels()
		{
			var comm = new CommunicationCollection { Separation = 105 };
			Assert.Equal(new[] { 121, 121 }, new[] { comm.txtPhone.Left, comm.txtWeb.Left });
		}

		[Fact]
		public void ReadOnlyLabelRaisesNoClick()
		{
			var lbl = new RelateLabel { ReadOnly = true };
			int intClicks = 0;
			lbl.Click += (s, e) => intClicks++;
			lbl.PerformClick();
			lbl.ReadOnly = false;
			lbl.PerformClick();
			Assert.Equal(1, intClicks);
		}

		[Fact]
		public void TextEditSettingsTakeEffectAtEndInit()
		{
			var txt = new RelateTextEdit();
			txt.Properties.BeginInit();
			txt.MaxLength = 5;
			txt.ReadOnly = true;
			Assert.False(((TextBox)txt).ReadOnly);
			txt.Properties.EndInit();
			Assert.Equal(5, ((TextBox)txt).MaxLength);
			Assert.True(((TextBox)txt).ReadOnly);
		}
	}
}

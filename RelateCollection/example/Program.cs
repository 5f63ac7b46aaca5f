/*
 * Runs the Relate.Collection controls on a sample form, either for manual use or as a scripted
 * walk-through. In demo mode, Main queues RunDemo after the form is first shown. For each dialog,
 * RunDemo first registers a WhenShown answer and then calls the opener, which blocks until that
 * answer clicks a button. Print writes the values after each step, so the effect of OK and Cancel
 * can be compared.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Relate.Collection;

namespace RelateCollection.Example
{
	// Hosts CodeNameCollection and CommunicationCollection on one form. Interactive by default: click the
	// Phone, Mobile or Fax label to check a number, "More...." for the other values.
	// With the argument "demo" it fills the controls, answers each dialog itself, prints the values and exits.
	public class frmExample : Form
	{
		public CodeNameCollection Client = new CodeNameCollection();
		public CommunicationCollection Contact = new CommunicationCollection();

		public frmExample()
		{
			Text = "Relate.Collection example";
			ClientSize = new System.Drawing.Size(320, 230);
			Controls.Add(new Label { Text = "Client", Location = new System.Drawing.Point(16, 16), AutoSize = true });
			Client.Location = new System.Drawing.Point(56, 12);
			Contact.Location = new System.Drawing.Point(12, 48);
			Controls.Add(Client);
			Controls.Add(Contact);
			Client.Code = "ACME";
			Client.Description = "Acme Trading Ltd";
			Contact.Phone1 = "44-20-7946-0000";
			Contact.Mobile1 = "1-212-555-0100";
			Contact.Email1 = "office@acme.example";
			Contact.Web = "www.acme.example";
		}

		// Answers the next dialog of type T that opens (it runs modally, so a timer looks for it).
		static void WhenShown<T>(Action<T> answer) where T : Form
		{
			// The timer ticks on the UI thread and keeps ticking while a modal dialog runs its own
			// message loop, so the answer runs while the opener is still blocked.
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				// Only a visible dialog counts, so the answer waits until the dialog is actually
				// on screen.
				T dlg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (dlg == null) return;
				// Stopping the timer before answering keeps a later tick from answering the same
				// dialog a second time.
				timer.Stop();
				timer.Dispose();
				answer(dlg);
			};
			timer.Start();
		}

		void Print(string strJob)
		{
			Console.WriteLine("{0}: Code={1} Description={2} | Phone1={3} Phone2={4} Mobile1={5} Fax={6} Email1={7} Web={8} Other1={9}",
				strJob, Client.Code, Client.Description, Contact.Phone1, Contact.Phone2, Contact.Mobile1, Contact.Fax,
				Contact.Email1, Contact.Web, Contact.Other1);
		}

		public void RunDemo()
		{
			Print("start");
			Client.txtCode.Text = "BETA";
			Client.Description = "Beta Holdings";
			Client.ReadOnly = true;
			Console.WriteLine("code: Code={0} Description={1} code box read-only={2}", Client.Code, Client.Description, Client.txtCode.ReadOnly);

			// The answer is registered before the opener, because OpenPhoneDialog does not return
			// until the dialog is closed.
			WhenShown<frmPhoneDlg>(dlg => { dlg.txtPhone2.Text = "020 7946 0001"; dlg.txtOther1.Text = "Reception"; dlg.btnOk.PerformClick(); });
			Contact.OpenPhoneDialog(this, EventArgs.Empty);
			Print("More.... OK");
			// Cancel path: Phone 2 is changed only in the box, and the next Print shows what the
			// collection holds afterwards.
			WhenShown<frmPhoneDlg>(dlg => { dlg.txtPhone2.Text = "changed"; dlg.btnCancel.PerformClick(); });
			Contact.OpenPhoneDialog(this, EventArgs.Empty);
			Print("More.... Cancel");

			WhenShown<frmCheckPhoneDlg>(dlg =>
			{
				Console.WriteLine("check mobile: country={0} city={1} local={2} extension={3}", dlg.txtCountry.Text, dlg.txtCity.Text, dlg.txtLocal.Text, dlg.txtExtension.Text);
				dlg.btnOk.PerformClick();
			});
			Contact.OpenCheckPhoneDialogMobile1(this, EventArgs.Empty);
			WhenShown<frmCheckPhoneDlg>(dlg =>
			{
				Console.WriteLine("check fax: country={0} city={1} local={2} extension={3}", dlg.txtCountry.Text, dlg.txtCity.Text, dlg.txtLocal.Text, dlg.txtExtension.Text);
				dlg.btnOk.PerformClick();
			});
			// A new fax number is set just before its check dialog opens, so the fields printed in
			// the answer above come from this number.
			Contact.Fax = "44 20 7946-0999";
			Contact.OpenCheckPhoneDialogFax(this, EventArgs.Empty);
			Print("phone check OK");
			Close();
		}
	}

	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			frmExample frm = new frmExample();
			if (args.Contains("demo"))
				frm.Shown += (s, e) => frm.BeginInvoke(new Action(frm.RunDemo));
			Application.Run(frm);
		}
	}
}

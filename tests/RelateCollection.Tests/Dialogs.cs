using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RelateCollection.Tests
{
	static class Dialogs
	{
		// The collection opens its dialogs modally; a timer answers the next one of type T that shows.
		public static void WhenShown<T>(Action<T> answer) where T : Form
		{
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				T dlg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (dlg == null) return;
				timer.Stop();
				timer.Dispose();
				answer(dlg);
			};
			timer.Start();
		}

		public static void ClickLabel(Control owner, string strName)
		{
			((Relate.Controls.RelateLabel)owner.Controls[strName]).PerformClick();
		}
	}
}

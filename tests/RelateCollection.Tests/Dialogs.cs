using System;
using System.Linq;
using System.Reflection;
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

		// Raises the label's Click as a mouse click does, through its OnClick.
		public static void ClickLabel(Control owner, string strName)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner.Controls[strName], new object[] { EventArgs.Empty });
		}
	}
}

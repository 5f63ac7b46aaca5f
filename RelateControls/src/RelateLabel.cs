using System;
using DevExpress.XtraEditors;

namespace Relate.Controls
{
	/// <summary>
	/// Label of the Relate forms; used as a link (Phone, Mobile, Fax, More...). A read-only label
	/// raises no Click.
	/// </summary>
	public class RelateLabel : LabelControl
	{
		public bool ReadOnly { get; set; }

		protected override void OnClick(EventArgs e)
		{
			if (!ReadOnly)
				base.OnClick(e);
		}
	}
}

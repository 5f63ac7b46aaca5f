using DevExpress.XtraEditors;

namespace Relate.Controls
{
	/// <summary>Button of the Relate forms.</summary>
	public class RelateButton : SimpleButton
	{
	}
}

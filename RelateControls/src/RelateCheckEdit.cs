using DevExpress.XtraEditors;

namespace Relate.Controls
{
	/// <summary>Check box of the Relate forms.</summary>
	public class RelateCheckEdit : CheckEdit
	{
	}
}

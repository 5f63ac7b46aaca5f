using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Relate.Controls
{
	/// <summary>
	/// Text editor of the Relate forms. MaxLength, ReadOnly, CharacterCasing and PasswordChar are set on
	/// the editor itself and kept in its Properties, so that designer code between
	/// Properties.BeginInit and EndInit takes effect at EndInit.
	/// </summary>
	public class RelateTextEdit : TextEdit
	{
		public new int MaxLength
		{
			get { return Properties.MaxLength; }
			set { Properties.MaxLength = value; }
		}

		public new bool ReadOnly
		{
			get { return Properties.ReadOnly; }
			set { Properties.ReadOnly = value; }
		}

		public new CharacterCasing CharacterCasing
		{
			get { return Properties.CharacterCasing; }
			set { Properties.CharacterCasing = value; }
		}

		public new char PasswordChar
		{
			get { return Properties.PasswordChar; }
			set { Properties.PasswordChar = value; }
		}
	}
}

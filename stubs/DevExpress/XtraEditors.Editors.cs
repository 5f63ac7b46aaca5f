// Stand-in for the DevExpress.XtraEditors editors (not the vendor's code): TextEdit is a TextBox,
// LabelControl a Label, SimpleButton a Button and CheckEdit a CheckBox, each with the vendor's
// Properties / Appearance / LookAndFeel objects applied to the Windows Forms control.
using System;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class TextEdit : TextBox
    {
        public TextEdit()
        {
            Properties = new RepositoryItemTextEdit { OwnerEdit = this };
        }

        public RepositoryItemTextEdit Properties { get; private set; }

        public bool EnterMoveNextControl { get; set; }

        public object EditValue
        {
            get { return Text; }
            set { Text = value == null || value is DBNull ? "" : Convert.ToString(value); }
        }

        // With EnterMoveNextControl, Enter moves focus to the next control on the form, as Tab does.
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || !EnterMoveNextControl || e.KeyCode != Keys.Enter) return;
            Control container = (Control)FindForm() ?? Parent;
            if (container == null) return;
            e.Handled = true;
            container.SelectNextControl(this, !e.Shift, true, true, true);
        }
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            Appearance = new AppearanceObject();
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
        }

        public AppearanceObject Appearance { get; private set; }
    }

    public class SimpleButton : Button
    {
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new RepositoryItemCheckEdit { OwnerEdit = this };
        }

        public RepositoryItemCheckEdit Properties { get; private set; }

        // AllowFocused = false: no focus rectangle is drawn when the box has focus.
        protected override bool ShowFocusCues
        {
            get { return Properties.AllowFocused && base.ShowFocusCues; }
        }
    }
}

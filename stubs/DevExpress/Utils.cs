// Stand-in for DevExpress.Utils (not the vendor's code): AppearanceObject keeps a font and colours with
// their Use… options and copies the ones in use onto a Windows Forms control.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public class AppearanceOptions
    {
        private bool useFont, useForeColor;
        internal event EventHandler Changed;

        public bool UseFont { get { return useFont; } set { useFont = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool UseForeColor { get { return useForeColor; } set { useForeColor = value; Changed?.Invoke(this, EventArgs.Empty); } }
    }

    public class AppearanceObject
    {
        private Font font;
        private Color foreColor = Color.Empty;

        public AppearanceObject()
        {
            Options = new AppearanceOptions();
            Options.Changed += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Changed;
        public AppearanceOptions Options { get; private set; }

        // As in the vendor's editors, assigning a value turns its Use… option on.
        public Font Font { get { return font; } set { font = value; Options.UseFont = value != null; } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; Options.UseForeColor = !value.IsEmpty; } }

        public void ApplyTo(Control control)
        {
            if (Options.UseFont && font != null) control.Font = font;
            if (Options.UseForeColor && !foreColor.IsEmpty) control.ForeColor = foreColor;
        }
    }
}

// Stand-in for DevExpress.LookAndFeel (not the vendor's code): styles and skin names are kept, nothing is
// painted differently; controls draw as plain Windows Forms controls.
namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }

    public class UserLookAndFeel
    {
        private static readonly UserLookAndFeel defaultLookAndFeel = new UserLookAndFeel();

        public static UserLookAndFeel Default { get { return defaultLookAndFeel; } }

        public LookAndFeelStyle Style { get; set; } = LookAndFeelStyle.Skin;
        public string SkinName { get; private set; } = "";

        public void SetSkinStyle(string skinName)
        {
            SkinName = skinName;
            Style = LookAndFeelStyle.Skin;
        }
    }
}

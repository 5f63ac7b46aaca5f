// Stand-in for DevExpress.LookAndFeel (not the vendor's code): styles are kept, nothing is
// painted differently; controls draw as plain Windows Forms controls.
namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Office2003, Skin }

    public class UserLookAndFeel
    {
        private static readonly UserLookAndFeel defaultLookAndFeel = new UserLookAndFeel();

        public static UserLookAndFeel Default { get { return defaultLookAndFeel; } }

        public LookAndFeelStyle Style { get; set; } = LookAndFeelStyle.Skin;

        public void SetSkinStyle(string skinName)
        {
            Style = LookAndFeelStyle.Skin;
        }
    }
}

// Stand-in for DevExpress.Skins (not the vendor's code): form skins are only switched on as a setting;
// forms keep their Windows Forms frames.
namespace DevExpress.Skins
{
    public static class SkinManager
    {
        public static bool AllowFormSkins { get; private set; }

        public static void EnableFormSkins()
        {
            AllowFormSkins = true;
        }
    }
}

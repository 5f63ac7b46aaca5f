// Stand-in for DevExpress.Skins (not the vendor's code): EnableFormSkins changes nothing;
// forms keep their Windows Forms frames.
namespace DevExpress.Skins
{
    public static class SkinManager
    {
        public static void EnableFormSkins()
        {
        }
    }
}

// Stand-in for Quiksoft EasyMail .NET's Parse component (not the vendor's code): AlertManager sets
// its licence key and declares an EmailMessage field that it never fills, so only those are here.
// License.Key is kept as given: this stand-in neither makes nor checks keys.
namespace Quiksoft.EasyMail.Parse
{
    public static class License
    {
        public static string Key { get; set; }
    }

    public class EmailMessage
    {
    }
}

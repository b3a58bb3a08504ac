// Stands in for Syncfusion.Licensing. The stand-in libraries need no licence of their own, so the key is
// accepted as it is.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}

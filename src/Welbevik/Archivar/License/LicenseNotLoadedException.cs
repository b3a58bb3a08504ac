namespace Welbevik.Archivar.License
{
    public class LicenseNotLoadedException : LicenseException
    {
        public LicenseNotLoadedException() : base("Die Lizenzdatei konnte nicht geladen werden.")
        {
        }
    }
}

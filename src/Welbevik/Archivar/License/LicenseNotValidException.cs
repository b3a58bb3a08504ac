namespace Welbevik.Archivar.License
{
    public class LicenseNotValidException : LicenseException
    {
        public LicenseNotValidException() : base("Lizenz ist nicht gültig. Wenden Sie sich an den Support.")
        {
        }
    }
}

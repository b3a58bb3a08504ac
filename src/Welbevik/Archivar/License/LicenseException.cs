using System;

namespace Welbevik.Archivar.License
{
    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }
}

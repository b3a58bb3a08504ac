using System;
using System.IO;

namespace Welbevik.Archivar.Services
{
    /// <summary>
    /// Builds paths in the program's folder under the user's application data
    /// (e.g. %APPDATA%\Welbevik\Archivar), creating the folder if it is missing.
    /// </summary>
    public class AppDataHandler
    {
        private readonly string _company;
        private readonly string _product;

        public AppDataHandler(string company, string product)
        {
            _company = company;
            _product = product;
        }

        public string BuildPath(string fileName)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _company, _product);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, fileName);
        }
    }
}

using System.Reflection;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Auxiliary
{
    public static class ArchivarVersionHelper
    {
        /// <summary>
        /// The version of the running program, or of this library when no program assembly is
        /// known (hosted from unmanaged code).
        /// </summary>
        public static string GetVersion()
        {
            var assembly = Assembly.GetEntryAssembly() ?? typeof(ArchivarVersionHelper).Assembly;
            return assembly.GetName().Version?.ToString();
        }

        /// <summary>
        /// This build carries the external data service (approval module, private documents).
        /// </summary>
        public static bool IsExternArchivar() => true;

        /// <summary>
        /// The build in which signing is forced; this build is not it.
        /// </summary>
        public static bool IsPritemexArchivar() => false;

        /// <summary>
        /// No update source is named anywhere in the program, so no newer version is known.
        /// </summary>
        public static Task<bool> IsNewArchivarVersionAvailable() => Task.FromResult(false);
    }
}

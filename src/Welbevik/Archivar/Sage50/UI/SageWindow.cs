using System.Diagnostics;
using System.Linq;

namespace Welbevik.Archivar.Sage50.UI
{
    public static class SageWindow
    {
        private const string SageProcessName = "Sesam";
        public const string SageWindowTitle = "Sage 50 Rechnungswesen";
        public const string InfoniqaWindowTitle = "Infoniqa ONE 50 Finanz";

        /// <summary>
        /// Returns the first "Sesam" process whose main window title contains either product title,
        /// or null. A process without a main window has an empty title and never matches.
        /// </summary>
        public static Process FindRunningProcess()
        { 
            return Process.GetProcessesByName(SageProcessName)
                .Where(p => p.MainWindowTitle.Contains(InfoniqaWindowTitle) || p.MainWindowTitle.Contains(SageWindowTitle))
                .FirstOrDefault();
        }
    }
}

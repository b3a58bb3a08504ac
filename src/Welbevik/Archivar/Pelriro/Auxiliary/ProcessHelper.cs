using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Welbevik.Archivar.Pelriro.Auxiliary
{
    public static class ProcessHelper
    {
        /// <summary>
        /// The running processes of that name whose main window title contains one of the parts
        /// (matchPartOfTitle) or equals one of them.
        /// </summary>
        public static List<Process> GetProcesses(string processName, bool matchPartOfTitle, string[] windowTitles)
        {
            return Process.GetProcessesByName(processName)
                .Where(p => windowTitles.Any(t => matchPartOfTitle
                    ? p.MainWindowTitle.Contains(t, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(p.MainWindowTitle, t, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }
    }
}

/*
 * Passes files and folders to the Windows shell: it opens a file through explorer.exe, shows a
 * folder in Explorer, and prints through the file type's PrintTo verb. Each method returns without
 * action when the target does not exist.
 */
using System.Diagnostics;
using System.IO;

namespace velriRel.Common
{
    public static class ProcessHelper
    {
        public static void OpenFile(string filePath, bool useShellExecute = false)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return;

            // The path is quoted so that a path with spaces stays one argument; explorer.exe then
            // opens the file with its associated application.
            ProcessStartInfo processStartInfo = new ProcessStartInfo()
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "explorer.exe",
                Arguments = $"\"{filePath}\"",
                UseShellExecute = useShellExecute
            };

            Process.Start(processStartInfo);
        }

        public static void ShowFolder(string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
                return;

            // The /e, switch makes Explorer open a window on the folder itself.
            ProcessStartInfo processStartInfo = new ProcessStartInfo()
            {
                FileName = "explorer.exe",
                Arguments = $"/e,\"{folderPath}\""
            };

            Process.Start(processStartInfo);
        }

        public static void PrintFile(string filePath, string printerName, bool waitForExit = true)
        {
            // Unlike the other methods, there is no separate blank check here; File.Exists returns
            // false for null or empty paths.
            if (!File.Exists(filePath))
                return;

            // PrintTo needs UseShellExecute so that the shell runs the print command registered
            // for the file type. The printer name is passed quoted as its argument.
            ProcessStartInfo processInfo = new ProcessStartInfo(filePath)
            {
                Verb = "PrintTo",
                Arguments = $"\"{printerName}\"",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = true
            };

            if (waitForExit)
            {
                using (Process process = Process.Start(processInfo))
                {
                    // Waits at most one minute. The process may still be running afterwards. No
                    // process is returned when a running instance takes over the job.
                    process?.WaitForExit((int)System.TimeSpan.FromMinutes(1).TotalMilliseconds);
                }
            }
            else
            {
                // Start may return null; otherwise the handle is released at once without waiting
                // for printing to finish.
                Process.Start(processInfo)?.Dispose();
            }
        }
    }
}

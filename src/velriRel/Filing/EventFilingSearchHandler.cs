/*
 * Lists the files in a subfolder of an event's filing folder whose names start with a prefix. Each
 * file is wrapped as a FilingItem, which is flagged as exact when its name without extension
 * equals the prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace velriRel.Filing
{
    public class EventFilingSearchHandler
    {
        private string _subFolder;

        public EventFilingSearchHandler(string eventFilingPath, string eventFilingSubFolder)
        {
            EventFilingPath = eventFilingPath;
            // Only the subfolder is required. A null or empty filing path gives no folder path and
            // no items.
            _subFolder = eventFilingSubFolder ?? throw new ArgumentNullException();
        }

        public string EventFilingPath { get; }

        public string FolderPath => GetAbsoluteSubFolderPath();

        public IEnumerable<FilingItem> GetItems(string prefix, Func<string, bool> predicate = null)
        {
            prefix = prefix ?? string.Empty;
            predicate = predicate ?? (a => true);

            string[] files = ReadDirectory(prefix);
            // For prefix "RE-7", RE-7.pdf is exact and RE-7-3.docx is not. The directory is read
            // now, but filtering and wrapping run lazily when the result is enumerated.
            return files.Where(predicate).Select(a => new FilingItem(a, Path.GetFileNameWithoutExtension(a).Equals(prefix)));
        }

        private string[] ReadDirectory(string prefix)
        {
            string absSubFolderPath = GetAbsoluteSubFolderPath();

            // A null path from a missing filing path makes Directory.Exists false, so an empty
            // array is returned.
            if (!Directory.Exists(absSubFolderPath))
                return new string[0];

            return Directory.GetFiles(absSubFolderPath, $"{prefix}*");
        }

        private string GetAbsoluteSubFolderPath()
        {
            if (string.IsNullOrEmpty(EventFilingPath))
                return null;

            return Path.Combine(EventFilingPath, _subFolder);
        }
    }
}

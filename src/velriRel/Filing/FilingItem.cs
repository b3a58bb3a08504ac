/*
 * Wraps one file path with its exact-match flag. Name, lowercase extension and last write time are
 * read from the path each time they are accessed.
 */
using System;
using System.IO;

namespace velriRel.Filing
{
    public class FilingItem
    {
        public FilingItem(string path, bool isExactMatch)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException();

            FilePath = path;
            IsExactMatch = isExactMatch;
        }

        public bool IsExactMatch { get; }

        public string FilePath { get; }

        public string FileName => Path.GetFileName(FilePath);

        public string FileExtension => Path.GetExtension(FilePath).ToLower();

        public DateTime LastModified => GetLastModifiedDate();

        private DateTime GetLastModifiedDate()
        {
            FileInfo fileInfo = new FileInfo(FilePath);

            // A missing file yields DateTime.MinValue instead of throwing, which compares as older
            // than any existing file.
            return fileInfo.Exists ? fileInfo.LastWriteTime : default;
        }
    }
}

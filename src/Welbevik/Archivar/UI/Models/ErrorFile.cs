/*
 * Pairs a file's full path with an error message, and takes the displayed file name from that
 * path.
 */
using System.IO;

namespace Welbevik.Archivar.UI.Models
{
	public class ErrorFile
	{
		public ErrorFile(string fullPath, string message)
		{
			FullPath = fullPath;
			Message = message;
		}

		public string FullPath { get; set; }
		public string FileName => Path.GetFileName(FullPath);
		public string Message { get; set; }
	}
}

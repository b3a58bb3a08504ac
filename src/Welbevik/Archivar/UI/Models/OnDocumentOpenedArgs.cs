/*
 * Carries the opened document's path and open flags, and gives the file name taken from that path.
 */
using System.IO;
using Welbevik.Archivar.Settings;

namespace Welbevik.Archivar.UI.Models
{
	public class OnDocumentOpenedArgs
	{
		public OnDocumentOpenedArgs(string path, bool asCopy, bool isPreApprovalFile)
		{
			Path = path;
			AsCopy = asCopy;
			IsPreApprovalFile = isPreApprovalFile;
		}

		public string Name => System.IO.Path.GetFileName(Path);
		public string Path { get; }
		public bool AsCopy { get; }
		public bool IsPreApprovalFile { get; }
	}
}

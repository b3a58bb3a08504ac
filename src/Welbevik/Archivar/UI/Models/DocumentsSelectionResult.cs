/*
 * Holds the outcome of a document selection: the chosen file paths and whether to copy them.
 */
namespace Welbevik.Archivar.UI.Models
{
	public class DocumentsSelectionResult
	{
		public DocumentsSelectionResult()
		{ }

		public string[] Files { get; set; }
		public bool CreateCopy { get; set; }
	}
}

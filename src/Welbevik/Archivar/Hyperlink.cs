namespace Welbevik.Archivar
{
    /// <summary>
    /// A link to a filed document in an exported list; the export writes it as a hyperlink cell.
    /// </summary>
    public class Hyperlink : Syncfusion.XlsIO.Hyperlink
    {
        public Hyperlink(string address, string textToDisplay) : base(address, textToDisplay)
        {
        }
    }
}

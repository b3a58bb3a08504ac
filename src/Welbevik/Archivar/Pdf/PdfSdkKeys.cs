namespace Welbevik.Archivar.Pdf
{
    /// <summary>
    /// Registration key of the PDF library. The product's key is not part of this source; the key
    /// stays empty here.
    /// </summary>
    public static class PdfSdkKeys
    {
        public static readonly string SFRegKey = string.Empty;
    }
}

namespace Welbevik.Archivar.Pdf
{
    /// <summary>
    /// How the selected pages are written. The filing names stand for what the PDF handler does
    /// with the file: a new receipt stores the selected pages as a new file, a replacement writes
    /// them as the new version of the filed file, and an overwrite appends them to the copy of the
    /// filed file.
    /// </summary>
    public enum PdfSavingType
    {
        None,
        SaveAs,
        SaveSelectedPages,
        AppendSelectedPages,
        InsertNew = SaveSelectedPages,
        Replace = SaveAs,
        Overwrite = AppendSelectedPages
    }
}

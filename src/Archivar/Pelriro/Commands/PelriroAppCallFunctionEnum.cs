namespace Archivar.Pelriro.Commands
{
    /// <summary>
    /// The task number the accounting program passes as first argument to Archivar.Pelriro.App
    /// (the README lists the numbers and their arguments).
    /// </summary>
    public enum PelriroAppCallFunctionEnum
    {
        OpenApprovalsWindow,
        ExportNotCompletedInvoices,
        OpenApprovalsWindowFromFile,
        OpenCurrenFile
    }
}

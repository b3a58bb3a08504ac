namespace Welbevik.Archivar.DataExtern.Webservice.Response
{
    /// <summary>
    /// RequestFailed is also what JsonHelper reports when a reply cannot be read.
    /// </summary>
    public enum ResponseCodes
    {
        EverthingsOK,
        AccessKeyExpired,
        NoDataFound,
        EmailingResponse,
        SaveFailed,
        TooMuchResponsibleUsers,
        RequestFailed
    }
}

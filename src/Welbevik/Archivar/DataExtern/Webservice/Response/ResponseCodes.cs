namespace Welbevik.Archivar.DataExtern.Webservice.Response
{
    /// <summary>
    /// RequestFailed is also what JsonHelper reports when a reply cannot be read. The values are the
    /// server's numbers; RequestSucceeded is the server's success code 0, as EverthingsOK.
    /// WebserviceError is only set on the client, for a reply without a known code.
    /// </summary>
    public enum ResponseCodes
    {
        EverthingsOK,
        RequestSucceeded = EverthingsOK,
        AccessKeyExpired,
        NoDataFound,
        EmailingResponse,
        SaveFailed,
        TooMuchResponsibleUsers,
        RequestFailed,
        WebserviceError
    }
}

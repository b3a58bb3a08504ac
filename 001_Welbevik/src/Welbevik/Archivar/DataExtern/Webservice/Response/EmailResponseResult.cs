namespace Welbevik.Archivar.DataExtern.Webservice.Response
{
    /// <summary>
    /// Values are fixed numbers; 1 is not used.
    /// </summary>
    public enum EmailResponseResult
    {
        ContinueProcess = 0,
        ApplicationAbortProcess = 2,
        FailedButContinueProcess = 3,
        UserAbortProcess = 4
    }
}

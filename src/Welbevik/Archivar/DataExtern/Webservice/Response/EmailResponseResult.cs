namespace Welbevik.Archivar.DataExtern.Webservice.Response
{
    /// <summary>
    /// Values are fixed numbers; Success (1) is every mail sent.
    /// </summary>
    public enum EmailResponseResult
    {
        ContinueProcess = 0,
        Success = 1,
        ApplicationAbortProcess = 2,
        FailedButContinueProcess = 3,
        UserAbortProcess = 4
    }
}

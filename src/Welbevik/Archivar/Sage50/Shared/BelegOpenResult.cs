/*
 * Holds the outcome of opening a document: a success flag and a German message for the user.
 */
namespace Welbevik.Archivar.Sage50.Shared
{
    public class BelegOpenResult
    {
        public BelegOpenResult(bool successful, string message)
        {
            Successful = successful;
            Message = message;
        }

        public bool Successful { get; set; }

        public string Message { get; set; }
    }
}

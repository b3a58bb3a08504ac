/*
 * Carries one received pipe line to MessageReceived handlers; derived classes can still set
 * Message.
 */
namespace Welbevik.Archivar.Sage50.Shared
{
    public class MessageReceivedEventArgs
    {
        public MessageReceivedEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; protected set; }
    }
}

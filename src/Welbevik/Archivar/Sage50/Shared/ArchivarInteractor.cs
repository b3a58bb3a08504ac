/*
 * Sends commands to another process over a named pipe whose name is the SHA-256 hex of the current
 * user name plus "-nr". Each method checks its inputs, builds a semicolon-separated message and
 * awaits ServerPipe.Send.
 */
using System;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Sage50.Shared
{
    public class ArchivarInteractor
    {
        private ServerPipe _serverPipe;

        public ArchivarInteractor()
        {
            var userNameHash = StringHashEx.GetHashString(Environment.UserName);
            // Only the outgoing name is used here; the incoming name stays empty because this
            // class never calls Wait.
            _serverPipe = new ServerPipe(string.Empty, userNameHash + "-nr");
        }

        public async Task SendBeleg(string mandantPfad, int belegNr)
        {
            if(string.IsNullOrEmpty(mandantPfad) || string.IsNullOrEmpty(belegNr.ToString()))
            {
                return;
            }
            // For example "SetBeleg;C:\Mandant;42".
            var message = $"SetBeleg;{mandantPfad};{belegNr}";
            await _serverPipe.Send(message);
        }

        public async Task SendOpenPreApprovalFile(string mandantPfad, string filePath)
        {
            if(string.IsNullOrEmpty(mandantPfad) || string.IsNullOrEmpty(filePath))
            {
                return;
            }
            var message = $"OpenPreApprovalFile;{mandantPfad};{filePath}";
            await _serverPipe.Send(message);
        }
    }
}

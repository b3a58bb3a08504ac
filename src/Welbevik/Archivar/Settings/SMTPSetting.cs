using System;

namespace Welbevik.Archivar.Settings
{
    /// <summary>
    /// A mail server connection; sent to the data service as JSON under these property names.
    /// </summary>
    public class SMTPSetting
    {
        public Guid Id { get; set; }
        public string HostOrIpAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int Port { get; set; } = 465;
        public bool IsSSL { get; set; } = true;
        public string SenderEmailAddress { get; set; }
    }
}

using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Welbevik.Framework.UI.MVVM;
using Welbevik.Archivar.Settings;

namespace Archivar.UIBase.Settings.Extern
{
    /// <summary>
    /// Editable view model for one SMTP server entry in settings. Entries are told apart by Id.
    /// IsEmpty marks an entry with no values entered. State records the pending change until
    /// AcceptChanges resets it to none. HasErrors and ValidateAsync cover the entry's properties.
    /// GetModel returns the SMTPSetting model for this entry.
    /// </summary>
    public interface ISMTPSettingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a value indicating whether all empty values of this instance.
        /// </summary>
        bool IsEmpty { get; }
        /// <summary>
        /// Gets the id of this smtp settings instance.
        /// </summary>
        Guid Id { get; }
        /// <summary>
        /// Gets or sets the host or ip address.
        /// </summary>
        /// <value>
        /// The host or ip address.
        /// </value>
        string HostOrIpAddress { get; set; }
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        string Username { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        string Password { get; set; }
        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        int Port { get; set; }
        /// <summary>
        /// Gets or sets the sender email address.
        /// </summary>
        /// <value>
        /// The sender email address.
        /// </value>
        string SenderEmailAddress { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether SSL should be used for the SMTP Connection.
        /// </summary>
        /// <value>
        ///   <c>true</c> if SSL should be used; otherwise, <c>false</c>.
        /// </value>
        bool IsSSL { get; set; }
        /// <summary>
        /// Gets the title of the tab instance.
        /// </summary>
        string TabTitle { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is changed.
        /// </summary>
        bool IsChanged { get; }
        /// <summary>
        /// Gets or sets the state of the change.
        /// </summary>
        /// <value>
        /// The state of the change.
        /// </value>
        ChangeState State { get; set; }
        /// <summary>
        /// Accepts the changes and reset the <see cref="State" /> to none.
        /// </summary>
        void AcceptChanges();
        /// <summary>
        /// Gets a value indicating whether this instance has errors.
        /// </summary>
        bool HasErrors { get; }
        /// <summary>
        /// Validates the properties of this instance.
        /// </summary>
        Task ValidateAsync();
        /// <summary>
        /// Gets the model of this instance.
        /// </summary>
        SMTPSetting GetModel();
    }
}

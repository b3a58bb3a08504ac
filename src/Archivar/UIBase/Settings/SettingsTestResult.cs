namespace Archivar.UIBase.Settings
{
    /// <summary>
    /// Class containing values for the impletmentation of an test result for settings
    /// </summary>
    public class SettingsTestResult
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the additional title.
        /// </summary>
        /// <value>
        /// The additional title.
        /// </value>
        public string AdditionalTitle { get; set; }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid { get; set; }
    }
}

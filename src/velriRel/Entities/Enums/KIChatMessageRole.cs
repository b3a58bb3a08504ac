namespace velriRel.Entities.Enums
{

    /// <summary>
    /// Rolle für eine Nachricht im KI‑Chat.
    /// </summary>
    public enum KIChatMessageRole
    {
        /// <summary>
        /// Explicit numbers keep stored message roles stable.
        /// </summary>
        User = 0,
        Assistant = 1
    }
}

using System;

namespace velriRel.Entities
{
    /// <summary>
    /// Befehle (Hinzufügen, Aktualisieren, Löschen) 
    /// </summary>
    [Serializable]
    public enum CommandType
    {
        /// <summary>
        /// Explicit numbers keep stored or transmitted commands stable.
        /// </summary>
        Add = 0,
        Update = 1,
        Delete = 2
    }
}

using System;

namespace velriRel.Entities
{
    /// <summary>
    /// Adressentypen als Enum (ERSATZ FUER ADRESSENTYPEN TABELLE vom 3.10.2017)
    /// </summary>
    [Serializable]
    public enum AddressType
    {
        /// <summary>
        /// Numbers are explicit so stored values stay stable when members are added or reordered.
        /// </summary>
        Main = 0,  // Hauptadresse, Rechnungsadresse
        Billing = 1,
        EndCustomer = 2 //Endkundenadresse
    }
}

/*
 * Builds a 27-character payment reference from an invoice number. The reference is the number,
 * then a modulo 10 recursive check digit, padded on the left with zeros.
 */
namespace velriRel.Common
{
    public static class QrRechnungHelper
    {
        public static string GetReference(int? invoiceNr)
        {
            // A null invoice number gives a null reference.
            string reference = invoiceNr.HasValue ? $"{invoiceNr}{Modulo10(invoiceNr.ToString())}" : null;

            if (reference == null)
                return null;

            // For example, invoice 12 gives "121" plus 24 leading zeros. A reference of 27 or more
            // characters is returned unpadded.
            int compensateDifference = 27 - reference.Length;

            if (compensateDifference > 0)
                return GetReferencePrefix(compensateDifference) + reference;

            return reference;
        }

        private static string GetReferencePrefix(int compensateDifference)
        {
            string referencePrefix = string.Empty;
            // Adds one "0" for each missing character.
            for (int i = 0; i < compensateDifference; i++)
            {
                referencePrefix += "0";
            }
            return referencePrefix;
        }

        // Implementierung der modulo10 rekursiv Rechenregel
        private static int Modulo10(string nummer)
        {
            // Übertragstabelle
            int[] tabelle = { 0, 9, 4, 6, 8, 2, 7, 1, 3, 5 };

            // Startwert ist immer 0 (Index)
            int übertrag = 0;
            // Each digit moves the carry through the table. For "12": carry 0 → table[1]=9 →
            // table[(9+2)%10]=table[1]=9, so the check digit is (10-9)%10 = 1.
            foreach (char ch in nummer)
            {
                // Übertrag = Tabelle[((Übertrag + ersten Wert als Zahl)%10)]
                übertrag = tabelle[(übertrag + ch - '0') % 10];
            }

            // Berechnung der Prüfziffer
            int prüfziffer = (10 - übertrag) % 10;

            return prüfziffer;
        }
    }
}

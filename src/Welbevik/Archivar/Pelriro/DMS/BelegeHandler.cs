/*
 * Writes a booking's document id into the ledger through the ledger's COM objects, but only when
 * that id is not already a GUID. The public method first settles the password, then runs the
 * private attempt with login types 3, 1 and 2 in that order, stopping at the first that reads the
 * Beleg. Each attempt logs in, reads the Beleg, may replace it, then logs out and releases its own
 * Mandant object.
 */
using System;
using fibusdk;
using Welbevik.Archivar.Pelriro.Auxiliary;
using Welbevik.Archivar.Sage50.Auxiliary;

namespace Welbevik.Archivar.Pelriro.DMS
{
    public class BelegeHandler
    {
        /// <summary>
        /// A null or empty passwd falls back to the mandant's stored password. If an attempt
        /// throws, the exception leaves this method and the later login types are not tried.
        /// </summary>
        public static void SetBelegNrAsDocId(LogWriter logWriter, string mandantPath, int belegNr, string belegNrRaw, short belegIndex, string passwd)
        {
            var password = string.IsNullOrEmpty(passwd)
                             ? ArchivarSettings.GetMandantPassword(mandantPath, logWriter)
                             : passwd;

            var res = SetBelegNrAsDocId(logWriter, mandantPath, 3, belegNr, belegNrRaw, belegIndex, password);
            if (!res)
            {
                res = SetBelegNrAsDocId(logWriter, mandantPath, 1, belegNr, belegNrRaw, belegIndex, password);
            }

            if (!res)
            {
                res = SetBelegNrAsDocId(logWriter, mandantPath, 2, belegNr, belegNrRaw, belegIndex, password);
            }
        }

        /// <summary>
        /// Returns true whenever Lesen reports 0, even if the DocId was left alone because it
        /// already parsed as a GUID. Any other result code gives false, so the caller moves on to
        /// the next login type.
        /// </summary>
        private static bool SetBelegNrAsDocId(LogWriter logWriter, string mandantPath, short loginType, int belegNr, string belegNrRaw, short belegIndex, string password)
        {
            logWriter.Log("Beleg.SetBelegNrAsDocId: mandantPath {0}, loginType {1}, belegNr {2}, belegIndex {3}", mandantPath, loginType, belegNr, belegIndex);
            // A fresh ledger COM object is created per attempt and released at the end, so
            // attempts share no login state.
            // Where there is no COM (Linux), the accounting program's stand-in (stubs/FibuNT) serves the coclass.
            Mandant mandant = (Mandant)Activator.CreateInstance(OperatingSystem.IsWindows() ? Type.GetTypeFromProgID("FibuNT.Mandant") : Type.GetType("FibuNT.Mandant, FibuNT", true));

            short res;
            try
            {
                var loginResult = mandant.Login(loginType, mandantPath, password);
                logWriter.Log("Beleg.SetBelegNrAsDocId: loginResult {0}", loginResult);

                var bel = (Beleg)mandant.NeuBeleg();
                res = bel.Lesen(belegNr, mandant);

                if (res == 0)
                {
                    var buchung = (Buchung)bel.Buchung(belegIndex);
                    // An existing GUID DocId is kept. Any other value, including null or empty, is
                    // replaced by the raw Beleg number and written back with Ersetzen, stamped
                    // with the current user name.
                    var isGuid = Guid.TryParse(buchung.DocId, out var docGuid);
                    if (!isGuid)
                    {
                        buchung.DocId = belegNrRaw;
                        bel.LastUserChanged = Environment.UserName;
                        bel.Ersetzen(mandant);
                    }
                }

                bel = null;
            }
            finally
            {
                // Logout runs whether or not the read succeeded or threw, before the COM object is released.
                mandant.Logout();

                if (OperatingSystem.IsWindows())
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mandant);
            }
            logWriter.Log("Beleg.SetBelegNrAsDocId: res {0}", res);

            return res == 0;
        }
    }
}

/*
 * Signs a PDF with a certificate embedded in the assembly as a resource, and hands the actual
 * signing to the injected IPdfHandler. The public SignAsync first tries one timestamp server. If
 * that attempt throws, the exception is logged and the same signing is repeated once against a
 * second timestamp server. A failure of that second attempt goes to the caller. Each attempt loads
 * the certificate afresh and disposes it once signing is done.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Pdf.Syncfusion
{
    public class QuoVadisSwissAdvancedSoftKeySigner : IPdfSigner
    {
        private readonly IExceptionUtility _exceptionUtility;
        private readonly IPdfHandler _pdfHandler;

        public QuoVadisSwissAdvancedSoftKeySigner(IExceptionUtility exceptionUtility,
                                                  IPdfHandler pdfHandler)
        {
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException(nameof(exceptionUtility));
            _pdfHandler = pdfHandler ?? throw new ArgumentNullException(nameof(pdfHandler));
        }

        public async Task SignAsync(string inputPath,
                                    string outputPath,
                                    bool disabledLtv)
        {
            // The flag keeps the retry outside the catch block, so an exception from the second
            // attempt is not logged here but thrown to the caller.
            var firstSignFailed = false;
            try
            {
                await SignAsync(inputPath, outputPath, disabledLtv, "http://tsa.pki.admin.ch/tsa");
            }
            catch (Exception e)
            {
                _exceptionUtility.LogException(e, Environment.UserName + ": QuoVadisSwissAdvancedSoftKeySigner.SignAsync() --> firstSignFailed");
                firstSignFailed = true;
            }
            if (firstSignFailed)
            {
                await SignAsync(inputPath, outputPath, disabledLtv, "http://tsa.quovadisglobal.com/TSS/HttpTspServer");
            }
        }

        private async Task SignAsync(string inputPath,
                                     string outputPath,
                                     bool disabledLtv,
                                     string timestampServer)
        {
            // The resource name must match the embedded file exactly; otherwise the stream is
            // null, and that becomes a FileNotFoundException.
            using (var stream = typeof(QuoVadisSwissAdvancedSoftKeySigner).Assembly.GetManifestResourceStream("Welbevik.Archivar.Ext.Syncfusion.Pdf.Sign.SoftKeys.Welbevik_Software_GmbH.pfx"))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("Signierungs-Zertifikat wurde nicht gefunden!");
                }
                using (var mStream = new MemoryStream())
                {
                    // The resource stream is copied into memory because the certificate
                    // constructor used below takes a byte array.
                    stream.CopyTo(mStream);
                    using (var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(mStream.ToArray(), GetCertSecString()))
                    {
                        await _pdfHandler.SignPdfAsync(inputPath, outputPath, disabledLtv, timestampServer, cert);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the certificate password as a read-only SecureString, appending one character at
        /// a time.
        /// </summary>
        private System.Security.SecureString GetCertSecString()
        {
            var secureString = new System.Security.SecureString();
            foreach (var c in "CERTIFICATE_PASSWORD_PLACEHOLDER")
            {
                secureString.AppendChar(c);
            }
            secureString.MakeReadOnly();

            return secureString;
        }
    }
}

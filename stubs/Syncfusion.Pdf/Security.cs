// Stands in for Syncfusion.Pdf.Security (digital signatures) over PDFsharp 6.2.4 and the CMS classes of .NET.
// PDFsharp writes the signature field (named as the caller names it) with room for the signature; the
// signature is a detached CMS over the file with a signing-certificate-v2 attribute (CAdES) and an RFC 3161
// time stamp from the given server. Long-term validation data (OCSP answers, CRLs) comes from no served
// package: with EnableLtv the whole certificate chain goes into the signature, nothing more.
using System;
using System.Formats.Asn1;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Syncfusion.Pdf.Parsing;
using Sharp = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Security
{
    public enum CryptographicStandard
    {
        CADES
    }

    public enum DigestAlgorithm
    {
        SHA256
    }

    public class PdfCertificate
    {
        public PdfCertificate(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        internal X509Certificate2 Certificate { get; }
    }

    public class PdfSignatureSettings
    {
        public CryptographicStandard CryptographicStandard { get; set; }

        public DigestAlgorithm DigestAlgorithm { get; set; }
    }

    public class PdfSignature
    {
        private const int ContentsLength = 24000;
        private const string ByteRangePlaceholder = "[0 0000000000 0000000000 0000000000]";
        private readonly PdfPageBase _page;
        private readonly PdfCertificate _certificate;
        private readonly string _name;

        public PdfSignature(PdfLoadedDocument document, PdfPageBase page, PdfCertificate certificate, string signatureName)
        {
            _page = page;
            _certificate = certificate;
            _name = signatureName;
            document.Signature = this;
        }

        /// <summary>
        /// Settings is never read in this stub: the digest is always SHA-256 and the SubFilter
        /// always ETSI.CAdES.detached, which are the only values the two enums here offer, whereas
        /// Syncfusion signs with whichever standard and digest are set.
        /// </summary>
        public PdfSignatureSettings Settings { get; } = new PdfSignatureSettings();

        public TimeStampServer TimeStampServer { get; set; }

        public bool EnableLtv { get; set; }

        /// <summary>Adds the signature field with placeholders for the byte range and the signature.</summary>
        internal void Prepare(Sharp.PdfDocument document)
        {
            var signature = new Sharp.PdfDictionary(document);
            signature.Elements.SetName("/Type", "/Sig");
            signature.Elements.SetName("/Filter", "/Adobe.PPKLite");
            signature.Elements.SetName("/SubFilter", "/ETSI.CAdES.detached");
            signature.Elements.SetString("/M", "D:" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "Z");
            signature.Elements["/Contents"] = new Sharp.PdfLiteral("<" + new string('0', ContentsLength) + ">");
            signature.Elements["/ByteRange"] = new Sharp.PdfLiteral(ByteRangePlaceholder);
            document.Internals.AddObject(signature);

            var field = new Sharp.PdfDictionary(document);
            field.Elements.SetName("/Type", "/Annot");
            field.Elements.SetName("/Subtype", "/Widget");
            field.Elements.SetName("/FT", "/Sig");
            field.Elements.SetString("/T", _name);
            field.Elements.SetInteger("/F", 132);
            field.Elements["/Rect"] = new Sharp.PdfLiteral("[0 0 0 0]");
            field.Elements.SetReference("/P", _page.Page);
            field.Elements.SetReference("/V", signature);
            document.Internals.AddObject(field);

            var annots = _page.Page.Elements.GetArray("/Annots");
            if (annots == null)
            {
                annots = new Sharp.PdfArray(document);
                _page.Page.Elements["/Annots"] = annots;
            }
            annots.Elements.Add(field.Reference);

            var form = document.Internals.Catalog.Elements.GetDictionary("/AcroForm");
            if (form == null)
            {
                form = new Sharp.PdfDictionary(document);
                document.Internals.AddObject(form);
                document.Internals.Catalog.Elements.SetReference("/AcroForm", form);
            }
            var fields = form.Elements.GetArray("/Fields");
            if (fields == null)
            {
                fields = new Sharp.PdfArray(document);
                form.Elements["/Fields"] = fields;
            }
            fields.Elements.Add(field.Reference);
            form.Elements.SetInteger("/SigFlags", 3);
        }

        /// <summary>Fills the byte range and the signature into the written file.</summary>
        internal byte[] Sign(byte[] pdf)
        {
            var text = Encoding.Latin1.GetString(pdf);
            var contentsStart = text.IndexOf("<" + new string('0', 64), StringComparison.Ordinal);
            var contentsEnd = contentsStart + ContentsLength + 2;
            var byteRange = string.Format("[0 {0} {1} {2}]", contentsStart, contentsEnd, pdf.Length - contentsEnd).PadRight(ByteRangePlaceholder.Length);
            Encoding.Latin1.GetBytes(byteRange).CopyTo(pdf, text.IndexOf(ByteRangePlaceholder, StringComparison.Ordinal));

            var signed = pdf.Take(contentsStart).Concat(pdf.Skip(contentsEnd)).ToArray();
            var cms = new SignedCms(new ContentInfo(signed), true);
            var signer = new CmsSigner(_certificate.Certificate)
            {
                DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"),
                IncludeOption = EnableLtv ? X509IncludeOption.WholeChain : X509IncludeOption.EndCertOnly
            };
            signer.SignedAttributes.Add(SigningCertificateV2(_certificate.Certificate));
            cms.ComputeSignature(signer, true);
            if (TimeStampServer != null)
            {
                var token = TimeStampServer.GetTimeStamp(cms.SignerInfos[0].GetSignature());
                cms.SignerInfos[0].AddUnsignedAttribute(new AsnEncodedData("1.2.840.113549.1.9.16.2.14", token.AsSignedCms().Encode()));
            }
            var hex = Convert.ToHexString(cms.Encode());
            if (hex.Length > ContentsLength)
            {
                throw new InvalidOperationException("Die Signatur ist zu gross für den reservierten Platz.");
            }
            Encoding.Latin1.GetBytes(hex).CopyTo(pdf, contentsStart + 1);
            return pdf;
        }

        /// <summary>ESS signing-certificate-v2 (RFC 5035) with the SHA-256 hash of the certificate.</summary>
        private static AsnEncodedData SigningCertificateV2(X509Certificate2 certificate)
        {
            var writer = new AsnWriter(AsnEncodingRules.DER);
            using (writer.PushSequence())
            using (writer.PushSequence())
            using (writer.PushSequence())
            {
                writer.WriteOctetString(SHA256.HashData(certificate.RawData));
            }
            return new AsnEncodedData("1.2.840.113549.1.9.16.2.47", writer.Encode());
        }
    }

    /// <summary>An RFC 3161 time-stamp server.</summary>
    public class TimeStampServer
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public TimeStampServer(Uri server)
        {
            Server = server;
        }

        public Uri Server { get; }

        /// <summary>True when the server answers a time-stamp request with a valid token.</summary>
        public bool IsValid
        {
            get
            {
                try
                {
                    return GetTimeStamp(new byte[] { 0 }) != null;
                }
                catch
                {
                    return false;
                }
            }
        }

        internal Rfc3161TimestampToken GetTimeStamp(byte[] data)
        {
            var request = Rfc3161TimestampRequest.CreateFromData(data, HashAlgorithmName.SHA256, requestSignerCertificates: true, nonce: RandomNumberGenerator.GetBytes(8));
            var content = new ByteArrayContent(request.Encode());
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/timestamp-query");
            using (var response = Client.Send(new HttpRequestMessage(HttpMethod.Post, Server) { Content = content }))
            {
                response.EnsureSuccessStatusCode();
                var answer = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                return request.ProcessResponse(answer, out _);
            }
        }
    }
}

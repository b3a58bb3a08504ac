// Stands in for the RFC 3161 time-stamp servers (tsa.pki.admin.ch and its fallback) that cannot be reached
// here. It listens on 127.0.0.1 and answers each time-stamp query with a token signed by the certificate it
// is given.
using System;
using System.Formats.Asn1;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace TimeStampAuthority
{
    public sealed class TimeStampAuthority : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly X509Certificate2 _certificate;
        private long _serialNumber;

        public TimeStampAuthority(X509Certificate2 certificate)
        {
            _certificate = certificate;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = new Uri("http://127.0.0.1:" + port + "/tsa/");
            _listener.Prefixes.Add(Address.ToString());
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public Uri Address { get; }

        public int Requests { get; private set; }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Requests++;
                using (var body = new MemoryStream())
                {
                    await context.Request.InputStream.CopyToAsync(body);
                    var answer = Answer(body.ToArray());
                    context.Response.ContentType = "application/timestamp-reply";
                    await context.Response.OutputStream.WriteAsync(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }
        }

        /// <summary>TimeStampResp with status granted and a token over the query's message imprint.</summary>
        private byte[] Answer(byte[] query)
        {
            // The decode result goes unchecked, so a malformed query gets no rejection status
            // here, unlike an RFC 3161 server.
            Rfc3161TimestampRequest.TryDecode(query, out var request, out _);
            var info = new AsnWriter(AsnEncodingRules.DER);
            using (info.PushSequence())
            {
                info.WriteInteger(1);
                info.WriteObjectIdentifier(request.RequestedPolicyId?.Value ?? "1.3.6.1.4.1.4146.2.3");
                using (info.PushSequence())
                {
                    using (info.PushSequence())
                    {
                        info.WriteObjectIdentifier(request.HashAlgorithmId.Value);
                    }
                    info.WriteOctetString(request.GetMessageHash().Span);
                }
                info.WriteInteger(++_serialNumber);
                info.WriteGeneralizedTime(DateTimeOffset.UtcNow, true);
                if (request.GetNonce() is ReadOnlyMemory<byte> nonce)
                {
                    info.WriteInteger(new BigInteger(nonce.Span, isUnsigned: true, isBigEndian: true));
                }
            }

            var token = new SignedCms(new ContentInfo(new Oid("1.2.840.113549.1.9.16.1.4"), info.Encode()));
            // Always embeds the signing certificate, whereas an RFC 3161 server includes it only
            // when the query sets certReq.
            var signer = new CmsSigner(_certificate) { IncludeOption = X509IncludeOption.EndCertOnly };
            var certificateId = new AsnWriter(AsnEncodingRules.DER);
            using (certificateId.PushSequence())
            using (certificateId.PushSequence())
            using (certificateId.PushSequence())
            {
                certificateId.WriteOctetString(SHA256.HashData(_certificate.RawData));
            }
            signer.SignedAttributes.Add(new AsnEncodedData("1.2.840.113549.1.9.16.2.47", certificateId.Encode()));
            token.ComputeSignature(signer, true);

            var response = new AsnWriter(AsnEncodingRules.DER);
            using (response.PushSequence())
            {
                using (response.PushSequence())
                {
                    response.WriteInteger(0);
                }
                response.WriteEncodedValue(token.Encode());
            }
            return response.Encode();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

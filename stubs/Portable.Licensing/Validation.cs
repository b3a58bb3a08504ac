// Stands in for Portable.Licensing.Validation (the library is not served): the chain
// Validate().ExpirationDate().And().Signature(publicKey).AssertValidLicense(). The signature is
// SHA256withECDSA (DER) over the licence XML without its <Signature> element, checked with
// BouncyCastle against a base64 SubjectPublicKeyInfo (named or explicit curve parameters).
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using Org.BouncyCastle.Security;

namespace Portable.Licensing.Validation
{
    public interface IValidationFailure
    {
        string Message { get; }
        string HowToResolve { get; }
    }

    public class GeneralValidationFailure : IValidationFailure
    {
        public string Message { get; set; }
        public string HowToResolve { get; set; }
    }

    public class ValidationChain
    {
        private readonly License license;
        private readonly List<(Func<License, bool> Validate, IValidationFailure Failure)> validators = new();

        internal ValidationChain(License license)
        {
            this.license = license;
        }

        internal ValidationChain Add(Func<License, bool> validate, IValidationFailure failure)
        {
            validators.Add((validate, failure));
            return this;
        }

        public ValidationChain And() => this;

        public IEnumerable<IValidationFailure> AssertValidLicense()
        {
            var failures = new List<IValidationFailure>();
            foreach (var validator in validators)
            {
                if (!validator.Validate(license))
                {
                    failures.Add(validator.Failure);
                }
            }
            return failures;
        }
    }

    public static class LicenseValidationExtensions
    {
        public static ValidationChain Validate(this License license) => new ValidationChain(license);

        public static ValidationChain ExpirationDate(this ValidationChain chain)
        {
            return chain.Add(license => license.Expiration > DateTime.Now, new GeneralValidationFailure
            {
                Message = "Licensing for this product has expired!",
                HowToResolve = "Your license is expired. Please contact your distributor/vendor to renew the license."
            });
        }

        public static ValidationChain Signature(this ValidationChain chain, string publicKey)
        {
            return chain.Add(license => VerifySignature(license, publicKey), new GeneralValidationFailure
            {
                Message = "License signature validation error!",
                HowToResolve = "The license signature and data does not match. This usually happens when a license file is corrupted or has been altered."
            });
        }

        private static bool VerifySignature(License license, string publicKey)
        {
            var signedData = new XElement(license.xmlData);
            var signTag = signedData.Element("Signature");
            if (signTag == null)
            {
                return false;
            }
            signTag.Remove();

            try
            {
                var document = Encoding.UTF8.GetBytes(signedData.ToString(SaveOptions.DisableFormatting));
                var signer = SignerUtilities.GetSigner("SHA256withECDSA");
                signer.Init(false, PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey)));
                signer.BlockUpdate(document, 0, document.Length);
                return signer.VerifySignature(Convert.FromBase64String(signTag.Value));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

/*
 * Wraps a signed license file read through Portable.Licensing and exposes its fields and custom
 * attributes as typed properties. Load must run first: every property except HasLicense goes
 * through a reader that throws LicenseNotLoadedException while no license is held. Validate checks
 * the expiration date and the signature against one of two embedded public keys, picked by the
 * license's LicenseVersion attribute. Custom attributes that are missing or fail to parse fall
 * back to 0 or false instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using Portable.Licensing.Validation;

namespace Welbevik.Archivar.License
{
    public class PortableLicense : ILicense
    {
        private string _licenseFilePath;

        private Portable.Licensing.License _license;

        /// <summary>
        /// Public key used for every license whose LicenseVersion attribute is not 2.
        /// </summary>
        private const string LicensePublicKey =
             "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABG4DAL34lMaX1ieIjcpHSkNFgNhUc0OviUgUT+Gl6MBIcQAB8SKLTop3DqlAUlXg9ZEzfjGu7yEWAd4JpS8G08g=";

        /// <summary>
        /// Public key used only for licenses whose LicenseVersion attribute parses to 2.
        /// </summary>
        private const string NewLicensePublicKey =
            "MIGbMBAGByqGSM49AgEGBSuBBAAjA4GGAAQB3Ih4ri6gRLI7jUVHErA2K7ThvN6JhSO1wsO5ONJosNyTi4edVHvLP2W8RpfmlLYjvRkfR6woEgxrr8/LYQxoEHQAVFhcRub/2BEKbZcQOC5nTWdvyPfUfiiFvgDyjt3FRU899VHZnm6bNMduL6XOsLAEntEYm5LGCffm53+PR551G+s=";

        public PortableLicense()
        {
        }

        /// <summary>
        /// A null or empty path throws ArgumentNullException. Any failure while opening or parsing
        /// the file becomes LicenseNotLoadedException, and a license loaded earlier stays in place
        /// while the stored path has already changed.
        /// </summary>
        public void Load(string licenseFilePath)
        {
            if (string.IsNullOrEmpty(licenseFilePath))
            {
                throw new ArgumentNullException();
            }

            _licenseFilePath = licenseFilePath;

            try
            {
                using (var reader = File.OpenText(_licenseFilePath))
                {
                    // Loading only parses the file; the expiry and signature are not checked until
                    // Validate is called.
                    _license = Portable.Licensing.License.Load(reader);
                }
            }
            catch
            {
                throw new LicenseNotLoadedException();
            }
        }
        public bool Validate()
        {
            return ValidateLicense();
        }
        public Guid Id
        {
            get { return ReadId(); }
        }
        public string Customer
        {
            get { return ReadCustomer(); }
        }
        public string Email
        {
            get { return ReadEmail(); }
        }
        public int Quantity
        {
            get { return ReadQuantity(); }
        }
        public DateTime Expiration
        {
            get { return ReadExpiration(); }
        }
        public bool IsExternApprovalModulActive
        {
            get { return ReadIsApprovalModulActive(); }
        }
        public int MaxResponsibleUsers
        {
            get { return ReadMaxResponsibleUsers(); }
        }
        public bool IsSignatureDisabled
        {
            get { return ReadSignatureDisabled(); }
        }
        /// <summary>
        /// The only member that reports the unloaded state instead of throwing.
        /// </summary>
        public bool HasLicense
        {
            get { return _license != null; }
        }
        public int DocumentLimitationPerMandant
        {
            get { return ReadDocumentLimitationPerMandant(); }
        }

        private int ReadDocumentLimitationPerMandant()
        {
            if (_license == null)
            {
                throw new LicenseNotLoadedException();
            }

            // The attribute key must match this exact spelling in the license file; an absent or
            // non-numeric value yields 0.
            if (_license.AdditionalAttributes.Contains("DocumentLimiationPerMandant"))
            {
                if (int.TryParse(_license.AdditionalAttributes.Get("DocumentLimiationPerMandant"), out int value))
                {
                    return value;
                }
            }

            return 0;
        }
        
        private bool ReadIsApprovalModulActive()
        {
            if (_license == null)
            {
                throw new LicenseNotLoadedException();
            }

            // An absent value, or one that bool.TryParse cannot read as true or false, yields
            // false, so the module stays off by default.
            if (_license.AdditionalAttributes.Contains("IsApprovalModulActive"))
            {
                if (bool.TryParse(_license.AdditionalAttributes.Get("IsApprovalModulActive"), out bool value))
                {
                    return value;
                }
            }

            return false;
        }

        private int ReadMaxResponsibleUsers()
        {
            if (_license == null)
            {
                throw new LicenseNotLoadedException();
            }

            if (_license.AdditionalAttributes.Contains("MaxResponsibleUsers"))
            {
                if (int.TryParse(_license.AdditionalAttributes.Get("MaxResponsibleUsers"), out int value))
                {
                    return value;
                }
            }

            return 0;
        }

        private bool ReadSignatureDisabled()
        {
            if (_license == null)
            {
                throw new LicenseNotLoadedException();
            }

            if (_license.AdditionalAttributes.Contains("SignatureDisabled"))
            {
                if (bool.TryParse(_license.AdditionalAttributes.Get("SignatureDisabled"), out bool value))
                {
                    return value;
                }
            }

            return false;
        }
        private Guid ReadId()
        {
            if (_license == null)
            {
                throw new LicenseNotLoadedException();
            }
            return _license.Id;
        }
        private int ReadQuantity()
        {
            if (_license == null)
            {
                throw new LicenseNotLoadedException();
            }
            return _license.Quantity;
        }
        private DateTime ReadExpiration()
        {
            if (_license == null)
            {
                throw new LicenseNotLoadedException();
            }
            // Converted to UTC and cut to the date part, so the time of day is dropped and callers
            // compare dates only.
            return _license.Expiration.ToUniversalTime().Date;
        }
        private string ReadCustomer()
        {
            if (_license == null)
            {
                throw new LicenseNotLoadedException();
            }
            // A license without a customer gives null here rather than throwing.
            if (_license.Customer == null) {
                return null;
            }

            var customer = _license.Customer.Name;
            // The company is appended only when both name and company are non-empty: Name "A" with
            // Company "B" gives "A (B)". Otherwise the name alone is returned, even when it is
            // empty or null.
            if (!string.IsNullOrEmpty(customer) && !string.IsNullOrEmpty(_license.Customer.Company))
            {
                customer = string.Format("{0} ({1})", _license.Customer.Name, _license.Customer.Company);
            }

            return customer;
        }
        private string ReadEmail()
        {
            if (_license == null)
            {
                throw new LicenseNotLoadedException();
            }
            return _license.Customer?.Email;
        }
        /// <summary>
        /// Has no null check of its own and relies on ValidateLicense having checked that a license
        /// is loaded. A missing, non-numeric or any version other than 2 selects the first key.
        /// </summary>
        private string GetPublicKey()
        {
            if (_license.AdditionalAttributes.Contains("LicenseVersion"))
            {
                if (int.TryParse(_license.AdditionalAttributes.Get("LicenseVersion"), out int version))
                {
                    if (version == 2)
                    {
                        return NewLicensePublicKey;
                    }
                }
            }
            return LicensePublicKey;
        }
        private bool ValidateLicense()
        {
            if (_license == null)
            {
                throw new LicenseNotLoadedException();
            }

            var publicKey = GetPublicKey();

            // ExpirationDate fails a license past its expiry, and Signature verifies the signed
            // content with the chosen key. AssertValidLicense collects the failures, so an empty
            // set means the license passed both checks.
            var validationFailures = _license.Validate().ExpirationDate().
                                              And().Signature(publicKey).AssertValidLicense();

            // No validation failures, able to validate
            return !validationFailures.Any();
        }
    }
}

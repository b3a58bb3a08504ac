/*
 * Loads the license file at the path AppDataHandler builds for "License.lic" through the injected
 * ILicense and exposes its data, validity and identifier. LoadAsync runs the load on a thread-pool
 * thread and then caches the license Id as a string in _id. GetLicenseInfo and ValidateAsync both
 * reload before reading. SetLicense only copies a new file into place without reloading, so its
 * contents are seen at the next load. The Id property prefers the cached value and otherwise reads
 * the "Id" element of the license XML directly.
 */
using Welbevik.Archivar.License;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Welbevik.Archivar.Services
{
    public class LicenseService : ILicenseService
    {
        private readonly ILicense _license;
        private readonly IExceptionUtility _exceptionUtility;
        private readonly AppDataHandler _appDataHandler;
        /// <summary>
        /// Cached identifier; set by LoadAsync and GetId, and returned by GetId whenever it is not
        /// blank.
        /// </summary>
        private string _id;

        public LicenseService(ILicense license, IExceptionUtility exceptionUtility)
        {
            // exceptionUtility may be null, which is why every logging call below goes through
            // "?.".
            _license = license ?? throw new ArgumentNullException();
            _exceptionUtility = exceptionUtility;
            _appDataHandler = new AppDataHandler("Welbevik", "Archivar");
        }

        public string BuildPath()
        {
            return _appDataHandler.BuildPath("License.lic");
        }

        private async Task LoadAsync()
        {
            await Task.Run(() => _license.Load(BuildPath()));
            // Reached only after Load completes, so a throwing Load leaves the previously cached
            // id in place.
            _id = _license?.Id.ToString();
        }

        public async Task<LicenseInfo> GetLicenseInfo()
        {
            try
            {
                await LoadAsync();

                return new LicenseInfo
                {
                    Name = _license.Customer,
                    Email = _license.Email,
                    Expiration = _license.Expiration,
                    Id = _license.Id,
                    IsExternApprovalModulActive = _license.IsExternApprovalModulActive,
                    MaxResponsibleUsers = _license.MaxResponsibleUsers,
                    IsSignatureDisabled = _license.IsSignatureDisabled
                };
            }
            catch
            {
                // Any failure while loading or reading license properties yields null rather than
                // an exception.
                return null;
            }
        }

        public async Task ValidateAsync()
        {
            // Unlike GetLicenseInfo, load errors propagate to the caller here.
            await LoadAsync();
            if (!_license.Validate())
            {
                throw new LicenseNotValidException();
            }
        }

        public async Task SetLicense(string licenseFilePath)
        {
            // A missing source file is ignored, and copy errors are swallowed below; an existing
            // license file is overwritten.
            if (!File.Exists(licenseFilePath))
            {
                return;
            }

            try
            {
                await Task.Run(() => File.Copy(licenseFilePath, BuildPath(), true));
            }
            catch { }
        }

        public string Id => GetId();

        private string GetId()
        {
            if (!string.IsNullOrWhiteSpace(_id))
            {
                return _id;
            }

            try
            {
                // Lookup order: the cached _id, then the file's "Id" element when the license
                // reports none, then the license's own Id, then null.
                if (!_license.HasLicense || string.IsNullOrWhiteSpace(_license?.Id.ToString()))
                {
                    var licensePath = BuildPath();
                    if (File.Exists(licensePath))
                    {
                        var settings = XDocument.Load(licensePath);
                        // A missing "Id" element stores null, so the next call tries again instead
                        // of reusing it.
                        _id = settings.Root.Element("Id")?.Value;

                        return _id;
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: LicenseService.GetId()");
            }

            try
            {
                // Also reached when the license has an Id, or when the file does not exist.
                _id = _license?.Id.ToString();

                return _id;
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: LicenseService.GetId()");
            }

            _id = null;
            return _id;
        }
    }
}

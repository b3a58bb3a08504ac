using System.Threading.Tasks;

namespace Welbevik.Archivar.License
{
    public interface ILicenseService
    {
        string BuildPath();
        Task<LicenseInfo> GetLicenseInfo();
        Task ValidateAsync();
        Task SetLicense(string licenseFilePath);
        string Id { get; }
    }
}

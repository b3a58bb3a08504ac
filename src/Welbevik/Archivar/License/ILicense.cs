using System;

namespace Welbevik.Archivar.License
{
    public interface ILicense
    {
        void Load(string licenseFilePath);
        bool Validate();
        Guid Id { get; }
        string Customer { get; }
        string Email { get; }
        int Quantity { get; }
        DateTime Expiration { get; }
        bool IsExternApprovalModulActive { get; }
        int MaxResponsibleUsers { get; }
        bool IsSignatureDisabled { get; }
        bool HasLicense { get; }
        int DocumentLimitationPerMandant { get; }
    }
}

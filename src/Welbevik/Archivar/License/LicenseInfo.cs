using System;

namespace Welbevik.Archivar.License
{
    public class LicenseInfo
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public DateTime Expiration { get; set; }
        public Guid Id { get; set; }
        public bool IsExternApprovalModulActive { get; set; }
        public int MaxResponsibleUsers { get; set; }
        public bool IsSignatureDisabled { get; set; }
    }
}

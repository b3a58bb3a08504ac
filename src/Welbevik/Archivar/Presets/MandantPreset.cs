using System;

namespace Welbevik.Archivar.Presets
{
    /// <summary>
    /// The settings kept for one mandant; the password is plain text in memory and encrypted in
    /// the settings file.
    /// </summary>
    public class MandantPreset
    {
        public string Name { get; set; }
        public string MandantPath { get; set; }
        public string AlternateFilingPath { get; set; }
        public string DefaultInputPath { get; set; }
        public string MandantPassword { get; set; }
        public int SelectedApprovalGroupId { get; set; }
        public Guid? SelectedSMTPSettingGuid { get; set; }
        public bool IsDefaultMandant { get; set; }
        public bool IsArchived { get; set; }

        public string DisplayName => Name;
    }
}

/*
 * Contract for the program's stored settings. Presets, mail servers, the export target and
 * user-interface choices are properties, with asynchronous load and save. Annotation and approvals
 * overview settings have their own save and get pairs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welbevik.Archivar.Presets;

namespace Welbevik.Archivar.Settings
{
    public interface ISettings
    {
        string EmailAttachmentName { get; set; }
        string EmailSubjectText { get; set; }
        bool SelectAllPages { get; set; }
        bool PreferDocumentCopy { get; set; }
        bool ShowDocumentOpenModeDialog { get; set; }
        bool IsLoggingActive { get; set; }
        AppTheme AppTheme { get; set; }
        bool IsPelriroLoggingActive { get; set; }
        bool IsNewEncryption { get; set; }
        List<MandantPreset> Presets { get; set; }
        List<SMTPSetting> SMTPSettings { get; set; }
        ExportFilingData ExportData { get; set; }

        Task LoadAsync();
        Task SaveAsync();
        Task SetIsLoggingActiveAsync();
        AppTheme GetAppTheme();
        /// <summary>
        /// reloadSettings defaults to true and onlyLoadMandantPathPreset to false, so a plain call
        /// passes only the mandant path.
        /// </summary>
        Task<MandantPreset> GetPresetFromMandantPathAsync(string mandantPath, bool reloadSettings = true, bool onlyLoadMandantPathPreset = false);
        void ImportExport(string path, bool isImport);
        Task SaveFreeTextAnnotationSettingsAsync(FreeTextAnnotationSettings settings);
        Task<FreeTextAnnotationSettings> GetFreeTextAnnotationSettingsAsync();
        Task SaveApprovalsOverviewSettingsAsync(ApprovalsOverviewSettings settings);
        Task<ApprovalsOverviewSettings> GetApprovalsOverviewSettingsAsync();
    }
}

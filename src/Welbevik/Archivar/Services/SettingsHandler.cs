/*
 * Holds the application settings in memory and moves them to and from Settings.xml through one
 * XmlConfig, built around the AppDataHandler and the symmetric key service. LoadAsync reads the
 * file, copies each value into the public properties and then marks every preset archived or not.
 * SaveAsync copies the properties back and writes the file. The properties start at null or
 * default values, so callers must load before using them. The static helpers read a single value
 * through their own XmlConfig, which has no logger or key service, and block until the read
 * finishes.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Security;
using Welbevik.Archivar.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Services
{
    public class SettingsHandler : ISettings
    {
        private readonly AppDataHandler _appDataHandler;
        private readonly XmlConfig _xmlConfig;
        private readonly IExceptionUtility _exceptionUtility;
        private readonly ICustomerSymmetricKeyService _symmetricKeyService;

        public SettingsHandler(IExceptionUtility exceptionUtility, ICustomerSymmetricKeyService symmetricKeyService)
        {
            _symmetricKeyService = symmetricKeyService ?? throw new ArgumentNullException();
            _exceptionUtility = exceptionUtility;
            _appDataHandler = GetAppDataHandler();
            _xmlConfig = new XmlConfig(_appDataHandler, _exceptionUtility, _symmetricKeyService);
        }

        public string EmailAttachmentName { get; set; }
        public string EmailSubjectText { get; set; }
        public bool SelectAllPages { get; set; }
        public bool PreferDocumentCopy { get; set; }
        public bool ShowDocumentOpenModeDialog { get; set; }
        public bool IsLoggingActive { get; set; }
        public AppTheme AppTheme { get; set; }
        public bool IsPelriroLoggingActive { get; set; }
        public bool IsNewEncryption { get; set; }

        public List<MandantPreset> Presets { get; set; }

        public List<SMTPSetting> SMTPSettings { get; set; }

        public ExportFilingData ExportData { get; set; }

        public static bool GetIsPelriroLoggingActive()
        {
            try
            {
                var appDataHandler = GetAppDataHandler();
                var xmlConfig = new XmlConfig(appDataHandler, null, null);
                // .Result blocks the calling thread; a failure surfaces as an AggregateException,
                // which is caught below so the method returns false.
                return Task.Run(() => xmlConfig.GetIsPelriroLoggingActive()).Result;
            }
            catch { }

            return false;
        }

        public static AppTheme GetAppThemeStatic()
        {
            try
            {
                var appDataHandler = GetAppDataHandler();
                var xmlConfig = new XmlConfig(appDataHandler, null, null);
                // Same blocking read as above; any failure falls back to the Light theme.
                return Task.Run(() => xmlConfig.GetAppTheme()).Result;
            }
            catch { }

            return AppTheme.Light;
        }

        public async Task SetIsLoggingActiveAsync()
        {
            try
            {
                // Errors while writing the flag are ignored.
                await Task.Run(() => _xmlConfig.SetIsLoggingActive());
            }
            catch { }
        }

        public AppTheme GetAppTheme()
        {
            try
            {
                // Blocks until the read finishes; on failure the error is logged and Light is
                // returned.
                return Task.Run(() => _xmlConfig.GetAppTheme()).Result;
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: SettingsHandler.GetIsPelriroLoggingActive()");
            }

            return AppTheme.Light;
        }

        /// <summary>
        /// With both flags set, only the preset for this path is read from the file and errors
        /// return null. Otherwise paths are compared after PelriroPath() normalisation; while
        /// Presets was never loaded, null is returned.
        /// </summary>
        public async Task<MandantPreset> GetPresetFromMandantPathAsync(string mandantPath, bool reloadSettings = true, bool onlyLoadMandantPathPreset = false)
        {
            if (reloadSettings && onlyLoadMandantPathPreset)
            {
                try
                {
                    // This path does not touch Presets, so the in-memory list is not updated.
                    return await Task.Run(() => _xmlConfig.GetPresetFromMandantPath(mandantPath));
                }
                catch (Exception ex)
                {
                    _exceptionUtility?.LogException(ex, $"{Environment.UserName}: SettingsHandler.GetPresetFromMandantPathAsync()");
                    return null;
                }                            
            }

            if(reloadSettings)
            {
                await LoadAsync();
            }
            
            // With reloadSettings false, the current in-memory list is searched as it is, without
            // reading the file.
            return Presets?.FirstOrDefault(p => p.MandantPath.PelriroPath() == mandantPath.PelriroPath());
        }

        public async Task LoadAsync()
        {
            try
            {
                // If Read throws, no property changes, and the archive loop below still runs over
                // the previous Presets.
                await Task.Run(() => _xmlConfig.Read());

                // Null lists and export data from the file are replaced by empty instances, so
                // loops and lookups on them don't meet null after a successful read.
                Presets = _xmlConfig.Presets ?? new List<MandantPreset>();
                PreferDocumentCopy = _xmlConfig.PreferDocumentCopy;
                ShowDocumentOpenModeDialog = _xmlConfig.ShowDocumentOpenModeDialog;
                IsLoggingActive = _xmlConfig.IsLoggingActive;
                IsPelriroLoggingActive = _xmlConfig.IsPelriroLoggingActive;
                ExportData = _xmlConfig.ExportData ?? new ExportFilingData();
                SelectAllPages = _xmlConfig.SelectAllPages;
                EmailAttachmentName = _xmlConfig.EmailAttachmentName;
                EmailSubjectText = _xmlConfig.EmailSubjectText;
                AppTheme = _xmlConfig.AppTheme;
                IsNewEncryption = _xmlConfig.IsNewEncryption;
                SMTPSettings = _xmlConfig.SMTPSettings ?? new List<SMTPSetting>();
            }
            catch(Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: SettingsHandler.LoadAsync()");
            }

            try
            {

                // This is kept in a separate try so that a failed archive check does not undo
                // values already loaded; if Presets was never loaded, the foreach throws on null
                // and the error is only logged.
                var mandantArchivingService = new MandantArchivingService();
                foreach (var preset in Presets)
                {
                    // IsArchived is recomputed on every load rather than read from the file.
                    preset.IsArchived = mandantArchivingService.IsMandantArchived(preset.MandantPath);
                }
            }
            catch(Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: SettingsHandler.LoadAsync().SetIsArchived");
            }
        }

        public async Task SaveAsync()
        {
            // A null Presets is written as an empty list. IsNewEncryption is not copied, so
            // XmlConfig keeps the value it last read.
            _xmlConfig.Presets = Presets ?? new List<MandantPreset>();
            _xmlConfig.PreferDocumentCopy = PreferDocumentCopy;
            _xmlConfig.ShowDocumentOpenModeDialog = ShowDocumentOpenModeDialog;
            _xmlConfig.IsLoggingActive = IsLoggingActive;
            _xmlConfig.IsPelriroLoggingActive = IsPelriroLoggingActive;
            _xmlConfig.ExportData = ExportData;
            _xmlConfig.SelectAllPages = SelectAllPages;
            _xmlConfig.EmailAttachmentName = EmailAttachmentName;
            _xmlConfig.EmailSubjectText = EmailSubjectText;
            _xmlConfig.AppTheme = AppTheme;
            _xmlConfig.SMTPSettings = SMTPSettings;
            // Unlike LoadAsync, errors from Write reach the caller.
            await Task.Run(() => _xmlConfig.Write());
        }

        public void ImportExport(string path, bool isImport)
        {
            if (isImport)
            {
                Import(path);
            }
            else
            {
                Export(path);
            }
        }

        public async Task SaveFreeTextAnnotationSettingsAsync(FreeTextAnnotationSettings settings)
        {
            // The annotation and approvals-overview settings are read from and saved to the file
            // directly through XmlConfig on the thread pool, without passing through the
            // properties above.
            await Task.Run(() => _xmlConfig.SaveFreeTextAnnotationSettings(settings));
        }

        public async Task<FreeTextAnnotationSettings> GetFreeTextAnnotationSettingsAsync()
        {
            return await Task.Run(() => _xmlConfig.GetFreeTextAnnotationSettings());
        }

        public async Task SaveApprovalsOverviewSettingsAsync(ApprovalsOverviewSettings settings)
        {
            await Task.Run(() => _xmlConfig.SaveApprovalsOverviewSettings(settings));
        }

        public async Task<ApprovalsOverviewSettings> GetApprovalsOverviewSettingsAsync()
        {
            return await Task.Run(() => _xmlConfig.GetApprovalsOverviewSettings());
        }

        private static AppDataHandler GetAppDataHandler()
        {
            // The instance and the static helpers use the same two names, so they address the same
            // settings file.
            return new AppDataHandler("Welbevik", "Archivar");
        }

        private void Export(string path)
        {
            var sourcePath = _appDataHandler.BuildPath("Settings.xml");
            // The name carries the local time to the second (yyyy-MM-dd_HH-mm-ss), so a second
            // export to the same folder within that second throws FileAlreadyExistsException.
            var filePath = Path.Combine(path, $"Archivar_Einstellungen_{ DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss" )}.xml");
            if (File.Exists(sourcePath))
            {
                if (File.Exists(filePath))
                {
                    throw new FileAlreadyExistsException();
                }

                File.Copy(sourcePath, filePath, false);
            }
            else
            {
                // A missing settings file raises a plain Exception rather than a specific type.
                throw new Exception("Konfigurationsdatei nicht gefunden!");
            }
        }

        private void Import(string filePath)
        {
            var settingsFilePath = _appDataHandler.BuildPath("Settings.xml");
            if (File.Exists(filePath))
            {
                if (File.Exists(settingsFilePath))
                {
                    // When a settings file exists, ImportPresets is tried first and a true result
                    // ends the import. Otherwise, or when no settings file exists, the import file
                    // replaces Settings.xml whole. The in-memory properties are not reloaded here.
                    if (_xmlConfig.ImportPresets(filePath, settingsFilePath))
                    {
                        return;
                    }
                }

                File.Copy(filePath, settingsFilePath, true);
            }
            else
            {
                throw new Exception("Import-Konfigurationsdatei nicht gefunden!");
            }
        }
    }
}

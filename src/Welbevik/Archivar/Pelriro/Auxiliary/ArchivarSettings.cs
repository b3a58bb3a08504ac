using System;
using System.Threading.Tasks;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.Settings;

namespace Welbevik.Archivar.Pelriro.Auxiliary
{
    /// <summary>
    /// The archive's settings for the parts the accounting program starts (app, command handler, DMS provider).
    /// The app hands in the settings of its container; every other caller gets them loaded when first asked.
    /// </summary>
    public static class ArchivarSettings
    {
        private static ISettings _settings;

        public static ISettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    Task.Run(() => FastLoadAndSetSettings("ArchivarSettings.Settings")).GetAwaiter().GetResult();
                }
                return _settings;
            }
            set => _settings = value;
        }

        /// <summary>
        /// Loads the settings with only what they need: licence, web service (for the key of the stored passwords) and key.
        /// </summary>
        public static async Task FastLoadAndSetSettings(string caller)
        {
            var exceptionUtility = new ExceptionUtility(ArchivarVersionHelper.GetVersion());
            var licenseService = new LicenseService(new PortableLicense(), exceptionUtility);
            var webservice = new Webservice(licenseService, new JsonResponseParser(exceptionUtility), null, exceptionUtility, null);
            var settings = new SettingsHandler(exceptionUtility, new ExternCustomerSymmetricKeyService(webservice, exceptionUtility));
            await settings.LoadAsync();
            _settings = settings;
        }

        // Both are read before any settings exist (theme at app start, logging when a LogWriter is created).
        public static AppTheme GetAppTheme() => SettingsHandler.GetAppThemeStatic();

        public static bool GetPelriroLoggingActive() => SettingsHandler.GetIsPelriroLoggingActive();

        public static string GetMandantPassword(string mandantPath, LogWriter logWriter)
        {
            var preset = GetPreset(mandantPath);
            if (preset == null)
            {
                logWriter?.Log("ArchivarSettings.GetMandantPassword: keine Voreinstellung für {0}", mandantPath);
            }
            return preset?.MandantPassword;
        }

        public static bool IsArchivarMandant(string mandantPath, string pwd)
        {
            return new MandantObj(mandantPath, pwd).Get().IsArchivingActive;
        }

        /// <summary>
        /// The archived PDF of the document, or null when it is in neither filing folder.
        /// </summary>
        public static string GetDocumentFilePath(string mandantPath, string pwd, string docId)
        {
            var settings = new MandantObj(mandantPath, pwd).Get();
            return PelriroFilingHelper.GetEffectiveFilePath(docId, settings.EffectiveFilingPath, settings.PrivateDocumentPath);
        }

        public static string GetMandantFilingPathFromLocalSettings(string mandantPath)
        {
            return GetPreset(mandantPath)?.AlternateFilingPath;
        }

        private static MandantPreset GetPreset(string mandantPath)
        {
            return Task.Run(() => Settings.GetPresetFromMandantPathAsync(mandantPath)).GetAwaiter().GetResult();
        }
    }
}

/*
 * Loads and saves the application settings kept in Settings.xml, plus two side files holding PDF
 * editor annotation defaults and the approvals overview page size. Read rebuilds the properties
 * and lists from the file, and Write serializes them back in the same element layout, so element
 * names must match between the two. Passwords of presets, SMTP settings and the export target are
 * held decrypted in memory. On read they are decrypted with either user-scoped DPAPI or the
 * customer symmetric key, chosen by IsNewEncryption, and on write they are always encrypted with
 * the symmetric key. Missing elements fall back to per-field defaults, while malformed values make
 * the parse helpers throw.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Security;
using Welbevik.Archivar.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace Welbevik.Archivar.Services
{
    /// <summary>
    /// Holds the settings read from and written to Settings.xml, plus the separate editor and
    /// overview files; every public method logs and swallows its exceptions except
    /// GetIsPelriroLoggingActive.
    /// </summary>
    public class XmlConfig
    {
        #region Fields

        /// <summary>
        /// Entropy passed to ProtectedData.Unprotect for old-scheme passwords. DPAPI only
        /// unprotects data protected with the same entropy, so changing these bytes makes every
        /// old-scheme password decrypt to an empty string.
        /// </summary>
        private readonly byte[] AdditionalBytes = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");

        /// <summary>
        /// May be null. Every use goes through ?. or a null check, so without it logging and the
        /// logging-flag push are simply skipped.
        /// </summary>
        private readonly IExceptionUtility _exceptionUtility;
        /// <summary>
        /// Supplies the key for encrypting and for new-scheme decrypting. It is consulted only when
        /// a password is non-empty.
        /// </summary>
        private readonly ICustomerSymmetricKeyService _symmetricKeyService;
        private readonly AppDataHandler _appDataHandler;

        #endregion Fields

        #region Constructor

        public XmlConfig(AppDataHandler appDataHandler, IExceptionUtility exceptionUtility, ICustomerSymmetricKeyService keyService)
        {
            // Only the path handler is required. The lists and ExportData start empty, so Write
            // and GetDefaultPresetVal work before any Read.
            this._appDataHandler = appDataHandler ?? throw new ArgumentNullException();
            this._exceptionUtility = exceptionUtility;
            this._symmetricKeyService = keyService;

            this.Presets = new List<MandantPreset>();
            this.ExportData = new ExportFilingData();
            this.SMTPSettings = new List<SMTPSetting>();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// EMail-Attachment-Name
        /// </summary>
        public String EmailAttachmentName { get; set; }

        /// <summary>
        /// EMail-Subject-Text
        /// </summary>
        public String EmailSubjectText { get; set; }

        /// <summary>
        /// Alle Seiten vorselektieren
        /// </summary>
        public Boolean SelectAllPages { get; set; }

        /// <summary>
        /// Signieren aktiviert
        /// </summary>
        public Boolean SigningEnabled { get; set; }

        /// <summary>
        /// Bevorzuge Dokumentenkopie.
        /// </summary>
        public Boolean PreferDocumentCopy { get; set; }

        /// <summary>
        /// zeigen den Dialog das Modus an, wenn ein Dokument aufgerufen wird (Kopieren Ja / Nein).
        /// </summary>
        public Boolean ShowDocumentOpenModeDialog { get; set; }

        /// <summary>
        /// Gibt an, ob die Logging-Funktion aktiv ist
        /// </summary>
        public Boolean IsLoggingActive { get; set; }

        /// <summary>
        /// Gibt das gewählte AppTheme an
        /// </summary>
        public AppTheme AppTheme { get; set; }

        /// <summary>
        /// Gibt an, ob das Logging-Funktion in Pelriro aktiv ist
        /// </summary>
        public Boolean IsPelriroLoggingActive { get; set; }

        /// <summary>
        /// Gibt an, ob die neue Verschlüsselung genutzt wird.
        /// </summary>
        public Boolean IsNewEncryption { get; set; }

        /// <summary>
        /// Mandantenvoreinstellungen
        /// </summary>
        public List<MandantPreset> Presets { get; set; }

        /// <summary>
        /// SMTP-Serververbindungen
        /// </summary>
        public List<SMTPSetting> SMTPSettings { get; set; }

        /// <summary>
        /// Exporteinstellungen
        /// </summary>
        public ExportFilingData ExportData { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the Setting value from xml, if Logging is active.
        /// </summary>
        public Boolean GetIsPelriroLoggingActive()
        {
            // Reads the file directly rather than the IsPelriroLoggingActive property, so it works
            // before Read runs. A missing element yields false.
            XDocument configDoc = XDocument.Load(_appDataHandler.BuildPath("Settings.xml"));

            return this.GetValueOrDefaultBoolean(configDoc.Root.Element("IsPelriroLoggingActive")?.Value);
        }

        /// <summary>
        /// Gets the Setting value from xml, for Apps-Theme.
        /// </summary>
        public AppTheme GetAppTheme()
        {
            try
            {
                XDocument configDoc = XDocument.Load(_appDataHandler.BuildPath("Settings.xml"));

                // A missing or non-numeric AppTheme element yields Light through the helper. The
                // fallback after the catch covers a missing or unreadable file.
                return this.GetAppTheme(configDoc.Root.Element("AppTheme")?.Value);
            }
            catch (Exception ex)
            {
                // The log text names GetIsPelriroLoggingActive although this is GetAppTheme, so
                // search logs by that name.
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.GetIsPelriroLoggingActive()");
            }

            return AppTheme.Light;
        }

        /// <summary>
        /// Sets the Setting value from xml, if Logging is active.
        /// </summary>
        public void SetIsLoggingActive()
        {
            try
            {
                // Without an exception utility there is nowhere to push the flag, so the file is
                // not read and IsLoggingActive keeps its value.
                if (this._exceptionUtility != null)
                {
                    XDocument configDoc = XDocument.Load(_appDataHandler.BuildPath("Settings.xml"));

                    // A missing element means logging is on.
                    this.IsLoggingActive = this.GetValueOrDefaultBoolean(configDoc.Root.Element("IsLoggingActive")?.Value, true);

                    this._exceptionUtility.IsLoggingActive = this.IsLoggingActive;
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.SetIsLoggingActive()");
            }
        }

        /// <summary>
        /// Gets the MandantPreset of the given mandantPath, if it exists
        /// </summary>
        public MandantPreset GetPresetFromMandantPath(String mandantPath)
        {
            try
            {
                // Reads the file instead of searching Presets, so the result does not depend on
                // Read having loaded the lists. The password is still decrypted using the
                // IsNewEncryption property, which only Read sets from the file.
                XDocument configDoc = XDocument.Load(_appDataHandler.BuildPath("Settings.xml"));

                if (configDoc.Root.Element("Presets") != null)
                {
                    foreach (XElement element in configDoc.Root.Element("Presets").Elements())
                    {
                        String presetPath = element.Element("Path")?.Value;
                        // Paths are compared after PelriroPath on both sides; a preset without a Path
                        // element passes null to it.
                        if (mandantPath.PelriroPath() == presetPath.PelriroPath())
                        {
                            // Returns a new instance for the first preset whose path matches.
                            // Unlike Read, IsDefaultMandant is not set here, and no match or any
                            // error gives null.
                            return new MandantPreset()
                            {
                                Name = element.Attribute("Name")?.Value,
                                MandantPath = element.Element("Path")?.Value,
                                AlternateFilingPath = element.Element("AlternateFilingPath")?.Value,
                                DefaultInputPath = element.Element("DefaultInputPath")?.Value,
                                MandantPassword = this.DecryptPassword(element.Element("MandantPassword")?.Value),
                                SelectedApprovalGroupId = this.GetValueOrDefaultInt(element.Element("SelectedApprovalGroupId")?.Value),
                                SelectedSMTPSettingGuid = this.GetValueOrDefaultGuidNull(element.Element("SelectedSMTPSettingGuid")?.Value),
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.GetPresetFromMandantPath()");
            }

            return null;
        }

        /// <summary>
        /// Reads the Presets from Xml-File.
        /// </summary>
        public void Read()
        {
            // Reset before the try, so a failed or partial load never leaves lists from an earlier
            // Read. Scalar properties other than SigningEnabled keep their previous values if
            // parsing fails before reaching them.
            this.Presets = new List<MandantPreset>();
            this.SMTPSettings = new List<SMTPSetting>();
            this.ExportData = new ExportFilingData();
            this.SigningEnabled = false;

            try
            {
                XDocument configDoc = XDocument.Load(_appDataHandler.BuildPath("Settings.xml"));

                // Missing elements default to false, except ShowDocumentOpenModeDialog,
                // IsLoggingActive and SelectAllPages, which default to true.
                this.PreferDocumentCopy = this.GetValueOrDefaultBoolean(configDoc.Root.Element("PreferDocumentCopy")?.Value);
                this.ShowDocumentOpenModeDialog = this.GetValueOrDefaultBoolean(configDoc.Root.Element("ShowDocumentOpenModeDialog")?.Value, true);
                this.SigningEnabled = this.GetValueOrDefaultBoolean(configDoc.Root.Element("SigningEnabled")?.Value);
                this.IsLoggingActive = this.GetValueOrDefaultBoolean(configDoc.Root.Element("IsLoggingActive")?.Value, true);
                this.IsPelriroLoggingActive = this.GetValueOrDefaultBoolean(configDoc.Root.Element("IsPelriroLoggingActive")?.Value);
                this.SelectAllPages = this.GetValueOrDefaultBoolean(configDoc.Root.Element("SelectAllPages")?.Value, true);
                this.AppTheme = this.GetAppTheme(configDoc.Root.Element("AppTheme")?.Value);
                // IsNewEncryption must be set before any password below is decrypted, because
                // DecryptPassword branches on it.
                this.IsNewEncryption = this.GetValueOrDefaultBoolean(configDoc.Root.Element("IsNewEncryption")?.Value);

                // The helper checks only whether the element exists: a missing element gives the
                // template, an empty one gives "". Write emits the element even for a null
                // property, so after one Write a null value reads back as "" rather than the
                // template.
                this.EmailAttachmentName = this.GetValueOrDefaultString(configDoc.Root.Element("EmailAttachmentName"), "{RgSteller}_{RgDatum}_{BelegNr}");
                this.EmailSubjectText = this.GetValueOrDefaultString(configDoc.Root.Element("EmailSubjectText"), "Rechnung von {RgSteller} prüfen");

                // Without a Presets element no default preset is applied either, because the
                // DefaultPreset lookup sits inside this block.
                if (configDoc.Root.Element("Presets") != null)
                {
                    foreach (XElement element in configDoc.Root.Element("Presets").Elements())
                    {
                        // A password that fails to decrypt becomes "" and the preset is still
                        // added.
                        MandantPreset mandant = new MandantPreset()
                        {
                            Name = element.Attribute("Name")?.Value,
                            MandantPath = element.Element("Path")?.Value,
                            AlternateFilingPath = element.Element("AlternateFilingPath")?.Value,
                            DefaultInputPath = element.Element("DefaultInputPath")?.Value,
                            MandantPassword = this.DecryptPassword(element.Element("MandantPassword")?.Value),
                            SelectedApprovalGroupId = this.GetValueOrDefaultInt(element.Element("SelectedApprovalGroupId")?.Value),
                            SelectedSMTPSettingGuid = this.GetValueOrDefaultGuidNull(element.Element("SelectedSMTPSettingGuid")?.Value),
                        };
                        this.Presets.Add(mandant);
                    }

                    // Default MandantPreset setzen
                    String defaultPresetName = configDoc.Root.Element("DefaultPreset")?.Value;
                    if (!String.IsNullOrEmpty(defaultPresetName))
                    {
                        // Every preset with that name is marked, so two presets sharing the
                        // default name both become default. GetDefaultPresetVal later writes back
                        // only the first.
                        foreach (MandantPreset preset in this.Presets.Where(a => a.Name == defaultPresetName))
                        {
                            preset.IsDefaultMandant = true;
                        }
                    }
                }

                if (configDoc.Root.Element("SMTPSettings") != null)
                {
                    foreach (XElement element in configDoc.Root.Element("SMTPSettings").Elements())
                    {
                        // Defaults for missing elements are Id Guid.Empty, Port 465 and IsSSL
                        // true. A malformed Id or Port throws and ends the read with the SMTP list
                        // partly filled.
                        SMTPSetting setting = new SMTPSetting()
                        {
                            Id = this.GetValueOrDefaultGuid(element.Element("Id")?.Value),
                            HostOrIpAddress = element.Element("HostOrIpAddress")?.Value,
                            Username = element.Element("Username")?.Value,
                            Password = this.DecryptPassword(element.Element("Password")?.Value),
                            Port = this.GetValueOrDefaultInt(element.Element("Port")?.Value, 465),
                            IsSSL = this.GetValueOrDefaultBoolean(element.Element("IsSSL")?.Value, true),
                            SenderEmailAddress = element.Element("SenderEmailAddress")?.Value,
                        };

                        this.SMTPSettings.Add(setting);
                    }
                }

                // ExportOptions
                if (configDoc.Root.Element("ExportData") != null)
                {
                    // The layout mirrors Write: IsActive as an attribute, Path/Value with an
                    // IsWebUrl attribute on Path, and Optional holding WebUserName and
                    // WebPassword.
                    XElement exportData = configDoc.Root.Element("ExportData");

                    this.ExportData.IsActive = this.GetValueOrDefaultBoolean(exportData?.Attribute("IsActive")?.Value);

                    this.ExportData.IsWebUrl = this.GetValueOrDefaultBoolean(exportData?.Element("Path")?.Attribute("IsWebUrl")?.Value);
                    this.ExportData.Path = exportData?.Element("Path")?.Element("Value")?.Value;

                    this.ExportData.OptionalWebUserName = exportData?.Element("Optional")?.Element("WebUserName")?.Value;
                    this.ExportData.OptionalWebPassword = this.DecryptPassword(exportData?.Element("Optional")?.Element("WebPassword")?.Value);
                }

                // Reached only when the whole file parsed, so a failed read leaves the exception
                // utility's flag unchanged.
                if (this._exceptionUtility != null)
                {
                    this._exceptionUtility.IsLoggingActive = this.IsLoggingActive;
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.Read()");
            }
        }

        /// <summary>
        ///  Writes the Presets from Xml-File.
        /// </summary>
        public void Write()
        {
            try
            {
                String filePath = _appDataHandler.BuildPath("Settings.xml");

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                // Each password is encrypted once before the file is overwritten, so one that
                // cannot be (no customer key) fails here and the stored passwords stay as they are.
                this.Presets?.ForEach(p => this.EncryptPassword(p.MandantPassword));
                this.SMTPSettings?.ForEach(s => this.EncryptPassword(s.Password));
                this.EncryptPassword(this.ExportData?.OptionalWebPassword);

                // XmlWriter.Create replaces any existing file at this path as soon as it opens it.
                using (XmlWriter writer = XmlWriter.Create(filePath, settings))
                {
                    writer.WriteStartDocument();

                    writer.WriteStartElement("Archivar");

                    // Sonstiges
                    writer.WriteElementString("PreferDocumentCopy", this.PreferDocumentCopy.ToString());
                    writer.WriteElementString("ShowDocumentOpenModeDialog", this.ShowDocumentOpenModeDialog.ToString());
                    writer.WriteElementString("SigningEnabled", this.SigningEnabled.ToString());
                    writer.WriteElementString("IsLoggingActive", this.IsLoggingActive.ToString());
                    writer.WriteElementString("IsPelriroLoggingActive", this.IsPelriroLoggingActive.ToString());
                    writer.WriteElementString("SelectAllPages", this.SelectAllPages.ToString());
                    writer.WriteElementString("EmailAttachmentName", this.EmailAttachmentName);
                    writer.WriteElementString("EmailSubjectText", this.EmailSubjectText);
                    // Stored as the enum's integer so GetAppTheme can parse it back with
                    // Int32.TryParse; a theme whose underlying value is 1 is written as "1".
                    writer.WriteElementString("AppTheme", ((Int32)this.AppTheme).ToString());
                    // Always written as true because EncryptPassword always uses the symmetric
                    // key, so the next Read decrypts with the new scheme.
                    writer.WriteElementString("IsNewEncryption", true.ToString()); // Jetzt immer mit neuer Verschlüsselung

                    // add's Default-Preset
                    writer.WriteElementString("DefaultPreset", this.GetDefaultPresetVal());

                    writer.WriteStartElement("Presets");

                    foreach (MandantPreset mandant in this.Presets)
                    {
                        writer.WriteStartElement("Preset");
                        writer.WriteAttributeString("Name", mandant.Name);
                        writer.WriteElementString("Path", mandant.MandantPath);
                        writer.WriteElementString("AlternateFilingPath", mandant.AlternateFilingPath);
                        writer.WriteElementString("DefaultInputPath", mandant.DefaultInputPath);
                        writer.WriteElementString("MandantPassword", this.EncryptPassword(mandant.MandantPassword));
                        writer.WriteElementString("SelectedApprovalGroupId", mandant.SelectedApprovalGroupId.ToString());
                        // A null Guid? produces an empty element, which GetValueOrDefaultGuidNull
                        // reads back as null. A set value is written in the hyphenated form
                        // Guid.Parse accepts.
                        writer.WriteElementString("SelectedSMTPSettingGuid", mandant.SelectedSMTPSettingGuid.ToString());
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();

                    writer.WriteStartElement("SMTPSettings");

                    foreach (SMTPSetting setting in this.SMTPSettings)
                    {
                        writer.WriteStartElement("Setting");
                        writer.WriteElementString("Id", setting.Id.ToString());
                        writer.WriteElementString("HostOrIpAddress", setting.HostOrIpAddress);
                        writer.WriteElementString("Username", setting.Username);
                        writer.WriteElementString("Password", this.EncryptPassword(setting.Password));
                        // Port and IsSSL are always written, so their read defaults of 465 and
                        // true apply only to files that lack these elements.
                        writer.WriteElementString("Port", setting.Port.ToString());
                        writer.WriteElementString("IsSSL", setting.IsSSL.ToString());
                        writer.WriteElementString("SenderEmailAddress", setting.SenderEmailAddress);

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    // ExportData
                    writer.WriteStartElement("ExportData");
                    // ExportData is non-null after construction and after every Read unless a
                    // caller assigns null.
                    writer.WriteAttributeString("IsActive", this.ExportData.IsActive.ToString());
                    writer.WriteStartElement("Path");
                    writer.WriteAttributeString("IsWebUrl", this.ExportData.IsWebUrl.ToString());
                    writer.WriteElementString("Value", this.ExportData.Path);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Optional");
                    writer.WriteElementString("WebUserName", this.ExportData.OptionalWebUserName);
                    writer.WriteElementString("WebPassword", this.EncryptPassword(this.ExportData.OptionalWebPassword));
                    writer.WriteEndElement();

                    writer.WriteEndElement();

                    writer.WriteEndElement();

                    writer.WriteEndDocument();
                }

                // The logging flag is pushed only after the file was written and closed without
                // error.
                if (this._exceptionUtility != null)
                {
                    this._exceptionUtility.IsLoggingActive = this.IsLoggingActive;
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.Write()");
            }
        }

        /// <summary>
        /// Importiert alle Presets aus der xml-Datei, die als 2. Parameter übergeben wird.
        /// </summary>
        /// <param name="newSettingsPath">Pfad zur "neuen" Settings Datei</param>
        /// <param name="oldSettingsPath">Pfad zur "alten" Settings Datei"</param>
        public Boolean ImportPresets(String newSettingsPath, String oldSettingsPath)
        {
            try
            {
                // A missing or malformed old file throws, is logged, and the method returns false.
                XDocument oldDoc = XDocument.Load(oldSettingsPath);

                if (oldDoc == null)
                {
                    return false;
                }

                // When the old file has no presets, neither file is touched and false is returned.
                IEnumerable<XElement> entries = oldDoc.Root.Element("Presets")?.Elements();

                String defaultPresetName = oldDoc.Root.Element("DefaultPreset")?.Value;

                if (entries != null && entries.Count() > 0)
                {
                    XDocument newDoc = XDocument.Load(newSettingsPath);

                    // The new file must already contain a Presets element; otherwise nothing is
                    // merged and false is returned.
                    if (newDoc.Root.Element("Presets") != null)
                    {
                        foreach (XElement item in entries)
                        {
                            // Copies an old preset only when no new preset has the same non-empty
                            // Path; comparison is exact, without PelriroPath.
                            if (!newDoc.Root.Element("Presets").Elements().Any(e => !String.IsNullOrEmpty(e.Element("Path")?.Value) && e.Element("Path").Value == item.Element("Path")?.Value))
                            {
                                // Elements are copied as stored, including the still-encrypted
                                // password text. Because item still belongs to oldDoc, LINQ to XML
                                // adds a copy. Presets without a Path never match and are always
                                // copied. For example, merging old presets with paths A and B into
                                // a new file holding A adds only B.
                                newDoc.Root.Element("Presets").Add(item);
                            }
                        }

                        // The old default name is applied only if the new file already has a
                        // DefaultPreset element; the element is not created here.
                        if (newDoc.Root.Element("DefaultPreset") != null && !String.IsNullOrEmpty(defaultPresetName))
                        {
                            newDoc.Root.Element("DefaultPreset").Value = defaultPresetName;
                        }

                        // The merged new document is written to oldSettingsPath, replacing the
                        // file there. The file at newSettingsPath is not modified.
                        newDoc.Save(oldSettingsPath);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.ImportPresets()");
            }

            return false;
        }

        /// <summary>
        /// Speichert die FreeTextAnnotation Einstellungen
        /// </summary>
        /// <param name="values">Zuspeichernde Werte</param>
        public void SaveFreeTextAnnotationSettings(FreeTextAnnotationSettings values)
        {
            try
            {
                // A separate file, so Settings.xml is untouched. The root element name is not
                // checked when loading.
                String filePath = _appDataHandler.BuildPath("Settings_PdfEditor.xml");

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                using (XmlWriter writer = XmlWriter.Create(filePath, settings))
                {
                    writer.WriteStartDocument();

                    writer.WriteStartElement("Archivar-PdfEditor-DefaultValues");
                    // Color.ToString gives the #AARRGGBB form that ColorConverter parses back in
                    // GetFreeTextAnnotationSettings.
                    writer.WriteElementString("FontColor", values.FontColor.ToString());
                    writer.WriteElementString("FontSize", values.FontSize.ToString());
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.SaveFreeTextAnnotationSettings()");
            }
        }

        /// <summary>
        /// Lädt die FreeTextAnnotation Einstellungen
        /// </summary>
        public FreeTextAnnotationSettings GetFreeTextAnnotationSettings()
        {
            // Starts from the defaults of a new instance. A missing file or missing elements keep
            // them, and a parse failure keeps the defaults for every value not yet read.
            FreeTextAnnotationSettings values = new FreeTextAnnotationSettings();

            try
            {
                String filePath = _appDataHandler.BuildPath("Settings_PdfEditor.xml");
                // A missing file is normal before the first save and is not logged.
                if (File.Exists(filePath))
                {
                    XDocument configDoc = XDocument.Load(filePath);

                    values.FontColor = this.GetValueOrDefaultColor(configDoc.Root.Element("FontColor")?.Value, values.FontColor);
                    values.FontSize = this.GetValueOrDefaultInt(configDoc.Root.Element("FontSize")?.Value, values.FontSize);
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.GetFreeTextAnnotationSettings()");
            }

            return values;
        }

        /// <summary>
        /// Speichert die ApprovalsOverview Einstellungen
        /// </summary>
        /// <param name="values">Zuspeichernde Werte</param>
        public void SaveApprovalsOverviewSettings(ApprovalsOverviewSettings values)
        {
            try
            {
                // Save and Get spell this file name identically; both literals must change
                // together or saved values are never found.
                String filePath = _appDataHandler.BuildPath("Settings_ApporovalsOverview.xml");

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                using (XmlWriter writer = XmlWriter.Create(filePath, settings))
                {
                    writer.WriteStartDocument();

                    writer.WriteStartElement("Archivar-ApprovalsOverview-DefaultValues");
                    writer.WriteElementString("OverviewPageSize", values.OverviewPageSize.ToString());
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.SaveApprovalsOverviewSettings()");
            }
        }

        /// <summary>
        /// Lädt die ApprovalsOverview Einstellungen
        /// </summary>
        public ApprovalsOverviewSettings GetApprovalsOverviewSettings()
        {
            // Starts from a new instance's default page size, which is kept if the file, element
            // or parse is missing or fails.
            ApprovalsOverviewSettings values = new ApprovalsOverviewSettings();

            try
            {
                String filePath = _appDataHandler.BuildPath("Settings_ApporovalsOverview.xml");
                if (File.Exists(filePath))
                {
                    XDocument configDoc = XDocument.Load(filePath);

                    values.OverviewPageSize = this.GetValueOrDefaultInt(configDoc.Root.Element("OverviewPageSize")?.Value, values.OverviewPageSize);
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.GetApprovalsOverviewSettings()");
            }

            return values;
        }

        /// <summary>
        /// Null or empty passwords become "" without touching the key, so Write succeeds without a
        /// customer key as long as every password is empty. Any other password needs a key from the
        /// service.
        /// </summary>
        private String EncryptPassword(String passwd)
        {
            try
            {
                if (String.IsNullOrEmpty(passwd))
                {
                    return "";
                }

                return SymmetricDataManager.Encrypt(passwd, this._symmetricKeyService.Key);
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.EncrpytPassword()");
                // Rethrown so Write stores nothing rather than an empty password.
                throw;
            }
        }

        private String DecryptPassword(String passwd)
        {
            // The scheme depends only on the IsNewEncryption property at the time of the call, so
            // old-scheme files are still read with DPAPI until they are saved again.
            if (!this.IsNewEncryption)
            {
                return this.DecryptPassword_Old(passwd);
            }

            try
            {
                if (String.IsNullOrEmpty(passwd))
                {
                    return "";
                }

                return SymmetricDataManager.Decrypt(passwd, this._symmetricKeyService.Key);
            }
            catch (Exception ex)
            {
                // Failures are logged and give "" rather than throwing, so one bad password does
                // not abort Read. A later Write then stores that password as an empty element.
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.DecryptPassword()");
            }

            return "";
        }

        private String DecryptPassword_Old(String passwd)
        {
            try
            {
                if (String.IsNullOrEmpty(passwd))
                {
                    return "";
                }

                // The stored text is Base64 of DPAPI-protected UTF-8 bytes, readable only by the
                // same Windows user with the same entropy. Anything else throws into the catch.
                byte[] decryptData = ProtectedData.Unprotect(Convert.FromBase64String(passwd), this.AdditionalBytes, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(decryptData);
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: XmlConfig.DecryptPassword()");
            }

            return "";
        }

        #region Helper

        /// <summary>
        /// Empty or missing text gives the default. Otherwise Boolean.Parse accepts "True"/"False"
        /// in any case and throws FormatException for anything else, such as "1" or "yes".
        /// </summary>
        private Boolean GetValueOrDefaultBoolean(String value, Boolean defaultVal = false)
        {
            if (String.IsNullOrEmpty(value))
            {
                return defaultVal;
            }

            return Boolean.Parse(value);
        }

        /// <summary>
        /// Tells a missing element (default) apart from an empty one (""), unlike the string-based
        /// helpers, which treat both as missing.
        /// </summary>
        private String GetValueOrDefaultString(XElement element, String defaultVal = null)
        {
            if (element == null)
            {
                return defaultVal;
            }

            return element.Value;
        }

        /// <summary>
        /// Int32.Parse uses the current culture and throws on non-numeric or out-of-range text such
        /// as "3000000000".
        /// </summary>
        private Int32 GetValueOrDefaultInt(String value, Int32 defaultValue = 0)
        {
            if (String.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            return Int32.Parse(value);
        }

        /// <summary>
        /// Same pattern as the integer helper for single-precision values, parsed with the current
        /// culture.
        /// </summary>
        private Single GetValueOrDefaultFloat(String value, Single defaultValue = 0)
        {
            if (String.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            return Single.Parse(value);
        }

        /// <summary>
        /// ColorConverter accepts named colors and hex forms such as "#FF0000FF". Text it cannot
        /// convert throws before the type check, which only filters results that are not a Color.
        /// </summary>
        private Color GetValueOrDefaultColor(String value, Color defaultValue)
        {
            if (String.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            if (!(ColorConverter.ConvertFromString(value) is Color color))
            {
                return defaultValue;
            }

            return color;
        }

        /// <summary>
        /// Empty text gives Guid.Empty, so SMTP settings saved without an Id read back as
        /// Guid.Empty. Malformed text throws.
        /// </summary>
        private Guid GetValueOrDefaultGuid(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return Guid.Empty;
            }

            return Guid.Parse(value);
        }

        /// <summary>
        /// Unlike GetValueOrDefaultGuid, missing text means null rather than Guid.Empty.
        /// </summary>
        private Guid? GetValueOrDefaultGuidNull(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return default(Guid?);
            }

            return Guid.Parse(value);
        }

        /// <summary>
        /// Any integer is cast without checking that it is a defined AppTheme member, so "7" yields
        /// (AppTheme)7. Null, empty or non-numeric text gives Light.
        /// </summary>
        private AppTheme GetAppTheme(String value)
        {
            if (Int32.TryParse(value, out Int32 val))
            {
                return (AppTheme)val;
            }

            return AppTheme.Light;
        }

        /// <summary>
        /// Returns the first preset flagged IsDefaultMandant, or null when none is. Write then
        /// emits an empty DefaultPreset element, which Read treats as no default.
        /// </summary>
        private String GetDefaultPresetVal()
        {
            return this.Presets.Where(a => a.IsDefaultMandant)?.FirstOrDefault()?.Name;
        }

        #endregion Helper

        #endregion Methods
    }
}

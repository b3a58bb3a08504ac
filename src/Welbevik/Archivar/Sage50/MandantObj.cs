using fibusdk;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Pelriro.Auxiliary;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.Sage50.InfoniqaDb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Welbevik.Archivar.Sage50
 {
    /// <summary>
    /// Settings of one Mandant. They are read through SQL when the mandant file yields connection
    /// data, otherwise through the COM OMandant.
    /// </summary>
    public class MandantObj
    {
        private readonly string _mandantPath;
        private readonly string _mandantPasswd;
        private readonly bool _isSqlMandant;
        private readonly KeyValuePair<string, string> _sqlLoginData;
        private OMandant _mandant;

        public MandantObj(string mandantPath, string passwd = null, bool getPasswordIfEmpty = true)
        {
            _sqlLoginData = InfoniqaSqlBase.GetConnectionStringAndServerFromMandantFile(mandantPath);
            _isSqlMandant = this.IsSqlMandant(_sqlLoginData);

            _mandantPath = mandantPath ?? throw new ArgumentNullException();
            // When no password is passed and getPasswordIfEmpty is set, the stored local password
            // is used instead.
            _mandantPasswd = string.IsNullOrEmpty(passwd) & getPasswordIfEmpty ? ArchivarSettings.GetMandantPassword(mandantPath, null) : passwd;
            if (!string.IsNullOrEmpty(_mandantPasswd))
            {
                // Login and MandantPwd always use the upper-cased password.
                _mandantPasswd = _mandantPasswd.ToUpper();
            }
        }

        public string MandantPwd => _mandantPasswd;

        public bool LoggedIn => _mandant != null;

        public MandantSettings Get()
        {
            if (_isSqlMandant)
            {
                return GetFromSql();
            }
            
            return GetFromSDK();
        }

        private MandantSettings GetFromSDK()
        {
            try
            {
                Login();
                // Keys 11 to 20 of section 600 hold the archiving settings, and flags count as set
                // only when the value is "1". Archiving is active when key 70 of section 0 is "2".
                var settings = new MandantSettings
                {
                    Name = _mandant.Name,
                    FilingPath = _mandant.IniLesen(600, 11),
                    PrivateDocumentPath = ArchivarVersionHelper.IsExternArchivar() ? _mandant.IniLesen(600, 12) : null,
                    OldMandantId = _mandant.IniLesen(600, 13),
                    IsOcrOpeningActive = _mandant.IniLesen(600, 14) == "1",
                    IsPdfSignLtvDisabled = _mandant.IniLesen(600, 15) == "1",
                    IsMandantApprovalInactive = _mandant.IniLesen(600, 16) == "1",
                    ApprovalSageAccounts = new ApprovalSageAccounts(_mandant.IniLesen(600, 17)),
                    IsMandantPreApprovalActive = _mandant.IniLesen(600, 18) == "1",
                    IncludeCommentState = _mandant.IniLesen(600, 19) == "1",
                    EmailSendOnlyPathToDocument = _mandant.IniLesen(600, 20) == "1",
                    PreviousYearPath = _mandant.PfadVorjahr,
                    StartDate = _mandant.DatumAnfang,
                    IsArchivingActive = _mandant.IniLesen(0, 70) == "2",
                    IsSqlMandant = false,
                    SqlConnectionString = null,
                    SqlDbName = null
                };

                // This must run after the values above are filled in, because it may replace
                // PrivateDocumentPath and it maps placeholder values to null.
                SetBaseSettingValues(settings);
                return settings;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Logout();
            }
        }

        private MandantSettings GetFromSql()
        {
            try
            {
                var extractor = new InfoniqaSettingsExtractor(_sqlLoginData.Key, _sqlLoginData.Value);
                var settings = extractor.GetDbSettings();

                SetBaseSettingValues(settings);
                return settings;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void SetBaseSettingValues(MandantSettings settings)
        {
            settings.MandantPath = _mandantPath;
            settings.Password = _mandantPasswd;
            settings.Id = GetId();
            settings.AlternativeFilingPath = ArchivarSettings.GetMandantFilingPathFromLocalSettings(_mandantPath);

            if (ArchivarVersionHelper.IsPritemexArchivar())
            {
                // For this variant the private path is always the "Private" folder under the
                // effective filing path, and any value read earlier is discarded; a filing path
                // that is missing or a placeholder ("" or "0") gives none.
                settings.PrivateDocumentPath = string.IsNullOrEmpty(settings.EffectiveFilingPath) || settings.EffectiveFilingPath == "0" ? null : Path.Combine(settings.EffectiveFilingPath, "Private");
            }

            var manager = new MandantArchivingService();
            settings.IsArchived = manager.IsMandantArchived(_mandantPath);

            // The values "", "0" and "1" mean no private path. For FilingPath, "" and "0" mean no
            // path.
            if (settings.PrivateDocumentPath == "" || settings.PrivateDocumentPath == "0" || settings.PrivateDocumentPath == "1")
            {
                settings.PrivateDocumentPath = null;
            }

            if (settings.FilingPath == "" || settings.FilingPath == "0")
            {
                settings.FilingPath = null;
            }
        }

        /// <summary>
        /// It counts as a SQL mandant only when the key is not blank and the value is not empty.
        /// </summary>
        private bool IsSqlMandant(KeyValuePair<string, string> mandantFileResult)
        {
            if (!string.IsNullOrWhiteSpace(mandantFileResult.Key) && !string.IsNullOrEmpty(mandantFileResult.Value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null argument does nothing. Writing always goes through COM, and ApprovalSageAccounts
        /// must not be null. Key 13 (OldMandantId) is not written here.
        /// </summary>
        public void Save(MandantSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            try
            {
                Login();
                _mandant.IniSchreiben(600, 11, settings.FilingPath);

                if (ArchivarVersionHelper.IsExternArchivar())
                {
                    _mandant.IniSchreiben(600, 12, settings.PrivateDocumentPath);
                }

                _mandant.IniSchreiben(600, 14, settings.IsOcrOpeningActive ? "1" : "0");
                _mandant.IniSchreiben(600, 15, settings.IsPdfSignLtvDisabled ? "1" : "0");
                _mandant.IniSchreiben(600, 16, settings.IsMandantApprovalInactive ? "1" : "0");
                _mandant.IniSchreiben(600, 17, settings.ApprovalSageAccounts.GetStringFromValues());
                _mandant.IniSchreiben(600, 18, settings.IsMandantPreApprovalActive ? "1" : "0");
                _mandant.IniSchreiben(600, 19, settings.IncludeCommentState ? "1" : "0");
                _mandant.IniSchreiben(600, 20, settings.EmailSendOnlyPathToDocument ? "1" : "0");
                _mandant.IniSchreiben(0, 70, settings.IsArchivingActive ? "2" : "0");
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Logout();
            }
        }

        /// <summary>
        /// Keeps the old id in key 99 and then empties key 13. A null or empty id does nothing.
        /// </summary>
        public void ClearSageMandantId(string oldMandantId)
        {
            if (!string.IsNullOrEmpty(oldMandantId))
            {
                try
                {
                    Login();
                    _mandant.IniSchreiben(600, 99, oldMandantId);
                    _mandant.IniSchreiben(600, 13, "");
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    Logout();
                }
            }
        }

        internal OMandant OMandant => _mandant;

        internal void Login()
        {
            Login(0);
        }

        /// <summary>
        /// Each login creates a new COM instance. _mandant is set only when Login returns 0, so a
        /// failed login leaves LoggedIn false.
        /// </summary>
        internal void Login(short loginType)
        {
            if (!Directory.Exists(_mandantPath))
            {
                throw new FileNotFoundException($"Mandantenpfad wurde nicht gefunden (Path: {_mandantPath})");
            }

            // Where there is no COM (Linux), the accounting program's stand-in (stubs/FibuNT) serves the coclass.
            var mandant = (OMandant)Activator.CreateInstance(OperatingSystem.IsWindows()
                ? Marshal.GetTypeFromCLSID(new Guid("5C918D20-4120-101C-93C6-0000E8A00140"))
                : Type.GetType("FibuNT.Mandant, FibuNT", true));
            var result = mandant.Login(loginType, _mandantPath, _mandantPasswd);

            if (result != 0)
            {
                throw new Exception($"Mandant Login fehlgeschlagen (Path: {_mandantPath}) [{result}]");
            }

            _mandant = mandant;
        }

        internal void Logout()
        {
            short result = 0;
            if (_mandant != null)
            {
                result = _mandant.Logout();
            }

            // The forced collection and finalizer wait release COM wrappers that are no longer
            // referenced.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // A failed logout throws before _mandant is cleared, so LoggedIn stays true.
            if (result != 0)
            {
                throw new Exception($"Mandant Logout failed (Path: {_mandantPath}) [{result}]");
            }

            _mandant = null;
        }

        /// <summary>
        /// A path containing "pelriro" in any case gets its id from SagePathWithoutPelriro. Otherwise the
        /// id is the last segment, e.g. "C:\Data\ABC" gives "ABC".
        /// </summary>
        private string GetId()
        {
            if (!_mandantPath.ToLower().Contains("pelriro"))
            {
                return Path.GetFileName(_mandantPath);
            }

            return SagePathEx.SagePathWithoutPelriro(_mandantPath);
        }
    }
}

/*
 * Wraps one ExportFilingData settings object for editing: each property reads and writes the model
 * directly, so edits take effect immediately on the same instance that GetModel returns. Every
 * setter ignores an unchanged value and otherwise calls SetDirtyOnPropertyChanged. Path is checked
 * by the static ValidatePath, which demands a path or URL only while the export is active.
 * ValidateAsync is offered to the interface by forwarding to the base implementation, and
 * ChooseFolderCommand opens a folder picker only when the export is active and not in web-URL
 * mode.
 */
using Welbevik.Archivar.Settings.Extern;
using Welbevik.Framework.UI.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Welbevik.Archivar.DataExtern.UI.Settings
{
    public class ExportDataViewModel : Welbevik.Framework.UI.MVVM.ValidatableViewModelBaseSlim, IExportDataViewModel
    {
        #region Fields
        private readonly Archivar.UI.Models.IDocumentsSelector _documentsSelector;
        /// <summary>
        /// Not null-checked; every property dereferences it, so callers must pass a non-null model.
        /// </summary>
        private Welbevik.Archivar.Settings.ExportFilingData _exportData;
        #endregion

        #region Constructor
        public ExportDataViewModel(Welbevik.Archivar.Settings.ExportFilingData exportData, Archivar.UI.Models.IDocumentsSelector documentsSelector)
        {
            _documentsSelector = documentsSelector ?? throw new ArgumentNullException();
            _exportData = exportData;
            // In web-URL mode Path holds a URL, so there is no folder to browse and the command is
            // disabled.
            ChooseFolderCommand = new RelayCommand(param => ChooseFolder(), param => IsActive && !IsWebUrl);
        }
        #endregion

        #region Methods
        private void ChooseFolder()
        {
            // The current Path seeds the picker; cancelling, which yields null or empty, keeps the
            // old value.
            var selectedPath = _documentsSelector.GetFolderSelection(Path);

            if (!string.IsNullOrEmpty(selectedPath))
                Path = selectedPath;
        }
        #endregion        
        #region Public Methods
        public Welbevik.Archivar.Settings.ExportFilingData GetModel()
        {
            // Returns the same instance the setters have been mutating, not a copy.
            return _exportData;
        }
        #endregion

        public bool IsActive
        {
            get
            {
                return _exportData.IsActive;
            }
            set
            {
                if (value == _exportData.IsActive)
                    return;

                _exportData.IsActive = value;
                SetDirtyOnPropertyChanged();
            }
        }

        public bool IsWebUrl
        {
            get
            {
                return _exportData.IsWebUrl;
            }
            set
            {
                if (value == _exportData.IsWebUrl)
                    return;

                _exportData.IsWebUrl = value;
                // Also decides which message ValidatePath returns and whether ChooseFolderCommand
                // can run.
                SetDirtyOnPropertyChanged();
            }
        }

        /// <summary>
        /// The attribute finds ValidatePath by name on this type, so that method must stay public
        /// static with this signature.
        /// </summary>
        [CustomValidation(typeof(ExportDataViewModel), nameof(ValidatePath))]
        public string Path
        {
            get
            {
                return _exportData.Path;
            }
            set
            {
                if (value == _exportData.Path)
                    return;

                _exportData.Path = value;
                SetDirtyOnPropertyChanged();
            }
        }

        public string OptionalUsername
        {
            get
            {
                return _exportData.OptionalWebUserName;
            }
            set
            {
                if (value == _exportData.OptionalWebUserName)
                    return;

                _exportData.OptionalWebUserName = value;
                SetDirtyOnPropertyChanged();
            }
        }

        public string OptionalPassword
        {
            get
            {
                return _exportData.OptionalWebPassword;
            }
            set
            {
                if (value == _exportData.OptionalWebPassword)
                    return;

                _exportData.OptionalWebPassword = value;
                SetDirtyOnPropertyChanged();
            }
        }
        #region Commands
        public ICommand ChooseFolderCommand { get; }

        #endregion

        #region Validations
        public static ValidationResult ValidatePath(object obj, ValidationContext context)
        {
            // The cast assumes validation always runs against an ExportDataViewModel instance.
            var viewModel = (ExportDataViewModel)context.ObjectInstance;

            // An inactive export is always valid; whitespace-only counts as missing. With IsActive
            // true, Path "  " and IsWebUrl true, the URL-required message is returned.
            if (viewModel.IsActive && string.IsNullOrWhiteSpace(viewModel.Path))
            {
                if (viewModel.IsWebUrl)
                    return new ValidationResult("Url ist erforderlich.", new List<string> { nameof(Path) });
                else
                    return new ValidationResult("Pfad ist erforderlich.", new List<string> { nameof(Path) });
            }

            // Null equals ValidationResult.Success in DataAnnotations, meaning the path is valid.
            return null;
        }
        #endregion

        /// <summary>
        /// Explicit interface implementation that just forwards to the base class's validation.
        /// </summary>
        Task IExportDataViewModel.ValidateAsync() => base.ValidateAsync();
    }
}

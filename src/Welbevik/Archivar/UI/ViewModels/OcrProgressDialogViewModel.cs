using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Archivar.UIBase.Services;
using MahApps.Metro.Controls;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UIServices;
using Welbevik.Framework.UI.Commands;
using Welbevik.Framework.UI.MVVM;

namespace Welbevik.Archivar.UI.ViewModels
{
    /// <summary>
    /// Batch text recognition wizard: choose the mandant, choose the files (starting in the mandant
    /// preset's input folder), recognise them in place, and list the files that failed.
    /// </summary>
    public class OcrProgressDialogViewModel : ViewModelBase
    {
        public const string MandantEmptyText = "Kein Mandant ausgewählt";

        private readonly IDocumentsSelector _documentsSelector;
        private readonly IOCRProcessing _ocrProcessing;
        private readonly IMandantSelector _mandantSelector;
        private readonly ISettings _settings;
        private string _mandantPath;
        private string _inputPath;
        private string[] _files = new string[0];
        private bool _isProcessing;

        public OcrProgressDialogViewModel(IDocumentsSelector documentsSelector, IOCRProcessing ocrProcessing, IMandantSelector mandantSelector, ISettings settings, MetroWindow window, string mandantPath)
        {
            // Nulls are rejected; only the window is optional, and without it DialogService stays
            // null.
            _documentsSelector = documentsSelector ?? throw new ArgumentNullException();
            _ocrProcessing = ocrProcessing ?? throw new ArgumentNullException();
            _mandantSelector = mandantSelector ?? throw new ArgumentNullException();
            _settings = settings ?? throw new ArgumentNullException();
            DialogService = window == null ? null : new DialogService(window);
            // The choice starts from the current mandant; an empty or null result changes nothing,
            // because SetMandantAsync returns early.
            SelectMandantCommand = new RelayCommand(async _ => { _mandantSelector.Start(_mandantPath, out string directory); await SetMandantAsync(directory); });
            SelectFilesCommand = new RelayCommand(_ => SelectFiles());
            // Processing is offered only while idle and with at least one file; WPF asks this
            // again whenever it requeries.
            ProcessCommand = new RelayCommand(async _ => await ProcessAsync(), _ => !IsProcessing && FileCount > 0);
            AbortCommand = new RelayCommand(_ => Abort());
            MandantName = MandantEmptyText;
            // Not awaited, since a constructor cannot await; until the preset has loaded,
            // MandantName shows the empty text.
            _ = SetMandantAsync(mandantPath);
        }

        public event EventHandler RequestCloseDialog;
        public event EventHandler FilesSelected;
        public event EventHandler MandantSelected;
        public event EventHandler ProcessFinished;

        public IDialogService DialogService { get; }
        public ICommand SelectMandantCommand { get; }
        public ICommand SelectFilesCommand { get; }
        public ICommand ProcessCommand { get; }
        public ICommand AbortCommand { get; }
        public string MandantName { get; private set; }
        public int FileCount => _files.Length;
        public bool IsAborting { get; private set; }
        public bool CloseWhenFinished { get; set; }
        public bool ProcessFinishedWithErrors { get; private set; }
        public bool ProcessFinishedWithNoErrors { get; private set; }
        public ObservableCollection<ErrorFile> ErrorFiles { get; } = new ObservableCollection<ErrorFile>();

        public bool IsProcessing
        {
            get => _isProcessing;
            private set { _isProcessing = value; OnPropertyChanged(); }
        }

        private async Task SetMandantAsync(string mandantPath)
        {
            if (string.IsNullOrEmpty(mandantPath))
                return;

            var preset = await _settings.GetPresetFromMandantPathAsync(mandantPath);
            _mandantPath = mandantPath;
            _inputPath = preset?.DefaultInputPath;
            // Without a preset the folder name is shown. Trailing separators are trimmed first,
            // because GetFileName of "C:\Data\Mandant\" is empty; trimmed, it gives "Mandant".
            MandantName = preset?.DisplayName ?? Path.GetFileName(mandantPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            OnPropertyChanged(nameof(MandantName));
            MandantSelected?.Invoke(this, EventArgs.Empty);
        }

        private void SelectFiles()
        {
            _documentsSelector.StartOcrFileSelection(_inputPath, out string[] files);
            // A null result resets the selection to no files, which also disables processing.
            _files = files ?? new string[0];
            OnPropertyChanged(nameof(FileCount));
            if (FileCount > 0)
                FilesSelected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Recognises the chosen files in place; each failed file goes to ErrorFiles.
        /// </summary>
        public async Task ProcessAsync()
        {
            // Flags and the error list are reset before every run, so a run after an abort starts
            // afresh.
            IsProcessing = true;
            IsAborting = false;
            ErrorFiles.Clear();
            _ocrProcessing.AbortProcess = false;
            _ocrProcessing.HasError = false;
            try
            {
                // Failed files arrive through ErrorCollector during the run; an exception from the
                // run itself becomes an entry without a path.
                await _ocrProcessing.StartBulkProcessingAsync(null, _files, new ErrorCollector(ErrorFiles), false);
            }
            catch (Exception ex)
            {
                ErrorFiles.Add(new ErrorFile(null, ex.Message));
            }
            finally
            {
                IsProcessing = false;
            }

            // Both flags are set after every run, so exactly one of them is true.
            ProcessFinishedWithErrors = ErrorFiles.Count > 0;
            ProcessFinishedWithNoErrors = !ProcessFinishedWithErrors;
            OnPropertyChanged(nameof(ProcessFinishedWithErrors));
            OnPropertyChanged(nameof(ProcessFinishedWithNoErrors));
            // An abort always closes the dialog; otherwise it closes only when asked to and the
            // run had no errors.
            if (IsAborting || (CloseWhenFinished && ProcessFinishedWithNoErrors))
                RequestCloseDialog?.Invoke(this, EventArgs.Empty);
            else
                ProcessFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes each failed file as it is reported (the recognition reports on the caller's thread).
        /// </summary>
        private class ErrorCollector : IProgress<OcrProgress>
        {
            private readonly ObservableCollection<ErrorFile> _errorFiles;

            public ErrorCollector(ObservableCollection<ErrorFile> errorFiles) => _errorFiles = errorFiles;

            public void Report(OcrProgress value)
            {
                // Only failed files are kept; the message falls back to the exception's message.
                if (value.HasError)
                    _errorFiles.Add(new ErrorFile(value.FullPath, value.Message ?? value.Exception?.Message));
            }
        }

        private void Abort()
        {
            IsAborting = true;
            // This only asks the running process to stop; ProcessAsync closes the dialog once the
            // run returns.
            _ocrProcessing.AbortProcess = true;
        }
    }
}

using System;
using System.Windows.Input;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.UI.Models;
using Welbevik.Framework.UI.Commands;
using Welbevik.Framework.UI.MVVM;

namespace Welbevik.Archivar.UI.ViewModels
{
    /// <summary>
    /// View model of the batch text recognition: opens the recognition wizard for the mandant that
    /// was chosen last, by preset or by mandant selection.
    /// </summary>
    public class SectionOCRViewModel : ViewModelBase
    {
        private readonly IOcrProgressDialog _ocrProgressDialog;

        public SectionOCRViewModel(IOcrProgressDialog ocrProgressDialog)
        {
            _ocrProgressDialog = ocrProgressDialog ?? throw new ArgumentNullException();
            OcrCommand = new RelayCommand(_ => _ocrProgressDialog.ProcessOcr(MandantPath));
            Mediator.Register(MediatorToken.PresetSelectionChanged(), args => MandantPath = (args as MandantPreset)?.MandantPath);
            Mediator.Register(MediatorToken.MandantSelectionChanged(), args => MandantPath = (args as MandantInfo)?.MandantPath ?? MandantPath);
        }

        public string MandantPath { get; private set; }

        public ICommand OcrCommand { get; }
    }
}

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Welbevik.Framework.UI.Commands;

#pragma warning disable CS1591

namespace Welbevik.Archivar.DataExtern.UI.Auxiliary
{
    /// <summary>
    /// ViewModel for the custom dialogs approval set name and description tow which can be canceled async
    /// </summary>
    public class ApprovalSetNameAndDescriptionViewModel : IApprovalSetNameAndDescriptionViewModel
    {

        /// <summary>
        /// Wraps the handler passed to the constructor. OK and Cancel both close through it.
        /// </summary>
        private readonly ICommand _closeCommand;

        /// <summary>
        /// Constructor for this VM
        /// </summary>
        /// <param name="closeHandler"></param>
        public ApprovalSetNameAndDescriptionViewModel(Action<ApprovalSetNameAndDescriptionViewModel> closeHandler)
        {
            Cancel = false;

            // The handler receives this instance and tells OK from Cancel by reading the Cancel
            // flag.
            _closeCommand = new RelayCommand(c => closeHandler(this));
            CancelCommand = new RelayCommand(c => CancelApproval());
            OKCommand = new RelayCommand(c => OKApproval());
        }

        public string Title { get; set; }

        public string WarningMessage { get; set; }

        /// <summary>
        /// Button text ok text 
        /// </summary>
        public string OkText { get; set; }

        /// <summary>
        /// Label zum zusätzlichen Name
        /// </summary>
        public string AdditionalNameTitle { get; set; }

        public string AdditionalName { get; set; }

        /// <summary>
        /// Windows auth username
        /// </summary>
        public string WindowsUsername { get; set; }

        /// <summary>
        /// Label zur Beschreibung 
        /// </summary>
        public string DescriptionTitle { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Flag, ob der Dialog vom User mit Cancel geschlossen wird
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Command zum Schließen des Dialogs über Cancel
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Command zum Schließen des Dialogs über OK
        /// </summary>
        public ICommand OKCommand { get; private set; }

        public void CancelApproval()
        {
            // Cancel is set before the handler runs, because the handler reads it while closing.
            Cancel = true;
            _closeCommand.Execute(this);
        }

        public void OKApproval()
        {
            // Cleared explicitly so that OK is reported even after an earlier Cancel on the same
            // instance.
            Cancel = false;
            _closeCommand.Execute(this);
        }

    }
}

/*
 * Collects whether an existing file is replaced or appended to, and whether the choice was
 * cancelled, for a dialog that closes through a handler supplied by the caller. The OK and cancel
 * commands set Cancel and then call that handler with this instance, so the handler reads the
 * flags after the choice is made.
 */
using System;
using System.Windows.Input;
using Welbevik.Framework.UI.Commands;

namespace Welbevik.Archivar.UI
{
    public class RestartApprovalDocumentOptionViewModel
    {
        #region Properties

        public Boolean ReplaceExistingFile { get; set; }
        public Boolean AppendToExistingFile { get; set; }
        public Boolean Cancel { get; set; }

        public Boolean IsApprovalModuleActive { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand OKCommand { get; private set; }


        private readonly ICommand _closeCommand;

        public RestartApprovalDocumentOptionViewModel(Boolean isApprovalModuleActive, Action<RestartApprovalDocumentOptionViewModel> closeHandler)
        {
            Cancel              = false;
            IsApprovalModuleActive = isApprovalModuleActive;

            // Without the approval module, appending is preselected; with it, neither option
            // starts out set.
            if (!IsApprovalModuleActive)
                AppendToExistingFile = true;

            _closeCommand = new RelayCommand(c => {closeHandler(this);});
            CancelCommand = new RelayCommand(c => { CancelApproval(); });
            OKCommand = new RelayCommand(c => { OKApproval(); });

        }

        #endregion Properties

        #region Methods

        public void CancelApproval()
        {
            Cancel = true;
            _closeCommand.Execute(this);
        }

        public void OKApproval()
        {
            Cancel = false;
            _closeCommand.Execute(this);
        }

        #endregion Methods
    }
}

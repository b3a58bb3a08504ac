/*
 * Holds the text, button labels and visibility flags a message dialog binds to, and turns a button
 * press into a MessageDialogResult. Each of the three commands records its result first and then
 * runs the close command. The close command hands this instance to the handler given to the
 * constructor, so the handler can read Result once it has been set. The cancel and negative
 * buttons start hidden, and the width starts at 300.
 */
using System;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Welbevik.Framework.UI.Commands;

namespace Welbevik.Archivar.UI
{
    public class FixedMessageDialogViewModel 
    {
        #region Properties

        public String Title { get; set; }

        public String Message { get; set; }

        public Boolean IsCancelVisible { get; set; }

        public Boolean IsNegativeVisible { get; set; }

        public String CancelButtonText { get; set; }

        public String OKButtonText { get; set; }

        public String NegativeButtonText { get; set; }

        /// <summary>
        /// Keeps the enum's default value until one of the three button methods sets it.
        /// </summary>
        public MessageDialogResult Result { get; set; }

        public Int32 MaxWidth { get; set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand OKCommand { get; private set; }

        public ICommand NegativeCommand { get; private set; }

        private readonly ICommand _closeCommand;

        public FixedMessageDialogViewModel(Action<FixedMessageDialogViewModel> closeHandler)
        {
            IsNegativeVisible = false;
            IsCancelVisible = false;
            // The command parameter is ignored, so the handler always receives this view model.
            _closeCommand = new RelayCommand(c => { closeHandler(this); });
            CancelCommand = new RelayCommand(c => { Cancel(); });
            OKCommand = new RelayCommand(c => { OK(); });
            NegativeCommand = new RelayCommand(c => { Negative(); });
            MaxWidth = 300;
        }

        #endregion Properties

        #region Methods

        public void Negative()
        {
            Result = MessageDialogResult.Negative;
            _closeCommand.Execute(this);
        }

        public void Cancel()
        {
            Result = MessageDialogResult.Canceled;
            _closeCommand.Execute(this);
        }

        public void OK()
        {
            Result = MessageDialogResult.Affirmative;
            _closeCommand.Execute(this);
        }

        #endregion Methods
    }
}

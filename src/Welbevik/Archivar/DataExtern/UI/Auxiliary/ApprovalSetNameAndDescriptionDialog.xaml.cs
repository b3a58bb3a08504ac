/*
 * Hosts a MahApps custom dialog whose only code-behind logic moves keyboard focus from the
 * additional-name box to the description box when Return is pressed.
 */
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;

#pragma warning disable CS1591

namespace Welbevik.Archivar.DataExtern.UI.Auxiliary
{
    /// <summary>
    /// Interaction logic for ApprovalSetNameAndDescriptionDialog
    /// </summary>
    public partial class ApprovalSetNameAndDescriptionDialog : CustomDialog
    {
        #region Constructor
        
        public ApprovalSetNameAndDescriptionDialog(MetroDialogSettings dialogSettings) : base(dialogSettings)
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Event Handlers

        private void TbAdditionalName_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return is acted on; other keys pass through, and the event is not marked
            // handled.
            if (e.Key == Key.Return)
            {
                TbDescription.Dispatcher.Invoke(() => TbDescription.Focus());
            }
        }

        #endregion Event Handlers
    }
}

using MahApps.Metro.Controls.Dialogs;

namespace Welbevik.Archivar.UI
{
    /// <summary>
    /// A custom dialog for alerts.
    /// </summary>
    public partial class FixedMessageDialog : CustomDialog
    {
        /// <summary>
        /// Settings are passed to the base CustomDialog; the view model is assigned as DataContext
        /// by the caller.
        /// </summary>
        public FixedMessageDialog(MetroDialogSettings dialogSettings) : base(dialogSettings)
        {
            this.InitializeComponent();
        }
    }
}

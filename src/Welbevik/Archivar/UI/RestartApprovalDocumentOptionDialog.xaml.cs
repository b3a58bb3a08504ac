/*
 * Dialog view that passes the MahApps dialog settings on to CustomDialog and then loads its
 * markup.
 */
using MahApps.Metro.Controls.Dialogs;

namespace Welbevik.Archivar.UI
{
    public partial class RestartApprovalDocumentOptionDialog : CustomDialog
    {
        public RestartApprovalDocumentOptionDialog(MetroDialogSettings dialogSettings) : base(dialogSettings)
        {
            InitializeComponent();
        }
    }
}

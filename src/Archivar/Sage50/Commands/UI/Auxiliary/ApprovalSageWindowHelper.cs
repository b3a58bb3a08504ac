/*
 * Reports which of the payment-run, voucher or open-item dialogs currently exists.
 */
using Welbevik.Archivar.Sage50.UI;

namespace Archivar.Sage50.Commands.UI.Auxiliary
{
    public enum ApprovalSageWindow
    {
        None,
        Zahlungslauf,
        Beleg,
        OP,
        VorerfassteOPs
    }

    public static class ApprovalSageWindowHelper
    {
        /// <summary>
        /// The checks run in a fixed order and the first existing dialog wins, so a payment-run
        /// dialog hides a voucher dialog. With no dialog open it returns None; VorerfassteOPs is
        /// never returned here.
        /// </summary>
        public static ApprovalSageWindow GetCurrentSageWindow()
        {
            var currentWindow = ApprovalSageWindow.None;

            if (ZahlungslaufDialog.Exists)
            {
                currentWindow = ApprovalSageWindow.Zahlungslauf;
            }
            else if (BelegDialog.Exists)
            {
                currentWindow = ApprovalSageWindow.Beleg;
            }
            else if (OPDialog.Exists)
            {
                currentWindow = ApprovalSageWindow.OP;
            }

            return currentWindow;
        }
    }
}

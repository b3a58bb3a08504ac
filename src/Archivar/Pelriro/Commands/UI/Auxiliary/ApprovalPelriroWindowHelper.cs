using Archivar.Sage50.Commands.UI.Auxiliary;

namespace Archivar.Pelriro.Commands.UI.Auxiliary
{
    /// <summary>
    /// The Pelriro names of ApprovalSageWindow; NotSupported is its None (no supported dialog open).
    /// </summary>
    public enum ApprovalPelriroWindow
    {
        NotSupported = ApprovalSageWindow.None,
        Zahlungslauf = ApprovalSageWindow.Zahlungslauf,
        Beleg = ApprovalSageWindow.Beleg,
        OP = ApprovalSageWindow.OP,
        VorerfassteOPs = ApprovalSageWindow.VorerfassteOPs
    }

    public static class ApprovalPelriroWindowHelper
    {
        public static ApprovalPelriroWindow GetCurrentSageWindow()
        {
            return (ApprovalPelriroWindow)ApprovalSageWindowHelper.GetCurrentSageWindow();
        }
    }
}

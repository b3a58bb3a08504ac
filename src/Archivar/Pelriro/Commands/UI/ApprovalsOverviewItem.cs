using Welbevik.Archivar.DataExtern.Webservice;

namespace Archivar.Pelriro.Commands.UI
{
    /// <summary>
    /// One row of the approvals overview: an approval (its workflow) and the voucher it belongs to.
    /// </summary>
    public class ApprovalsOverviewItem
    {
        public ApprovalsOverviewItem(Approval approval, int frequency)
        {
            Approval = approval;
            Frequency = frequency;
        }

        public Approval Approval { get; }

        public int WorkflowId => Approval.Id;

        public int BelegNr => Approval.DocumentNr;

        public ApprovalStateEnum Status => Approval.State;

        /// <summary>
        /// How many approvals of the same voucher the overview holds.
        /// </summary>
        public int Frequency { get; }
    }
}

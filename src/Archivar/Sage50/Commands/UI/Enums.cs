/*
 * Voucher-state and approval filter choices; VoucherStateFilterItem.IntType exposes the explicit
 * VoucherStateEnum numbers.
 */
namespace Archivar.Sage50.Commands.UI
{
	public enum VoucherStateEnum
	{
		All = 0,
		Open = 1,
		NotCompleted = 2,
		OnlyWithComments = 3,
		OnlyWithNotCompletedComments = 4,
		PreApprovalsNotProceeded = 5
	}

	public enum ApprovalFilterEnum
	{
		All = 0,
		Approvals = 1,
		PreApprovals = 2
	}
}

/*
 * Holds the approvals overview's page size, which is 50 unless set.
 */
namespace Welbevik.Archivar.Settings
{
    public class ApprovalsOverviewSettings
    {
        public int OverviewPageSize { get; set; } = 50;
    }
}

/*
 * Toolbar commands. None is the zero value, so unassigned fields default to it.
 */
namespace Welbevik.Archivar.UI.Models
{
    public enum ToolbarBarCommandEnum
    {
        None,
        SelectInvoiceNr,
        SelectCost,
        FirstPageSelection,
        LastPageSelection,
        RemovePageSelection,
        SelectQrCode,
    }
}

/*
 * Contract for a dialog's texts: title, warning, OK label, captioned name and description fields,
 * a Windows user name, and a Cancel result flag.
 */
namespace Welbevik.Archivar.DataExtern.UI
{
    public interface IApprovalSetNameAndDescriptionViewModel
    {
        string Title { get; set; }
        string WarningMessage { get; set; }
        string OkText { get; set; }
        string AdditionalNameTitle { get; set; }
        string AdditionalName { get; set; }
        string WindowsUsername { get; set; }
        string DescriptionTitle { get; set; }
        string Description { get; set; }

        bool Cancel { get; set; }
    }
}

/*
 * Lets services and view models open, reload, save and close the previewed PDF, switch area and
 * page selection, move its section and read text from a page area.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;

using MahApps.Metro.Controls.Dialogs;

namespace Welbevik.Archivar.UI
{
    /// <summary>
    /// The open document in the preview pane, for services and view models.
    /// </summary>
    public interface IPdfInteractor
    {
        bool IsFileOpen { get; }

        bool HasChanges { get; }

        bool AreaSelectionEnabled { get; set; }

        bool PageSelectionEnabled { get; set; }

        Tuple<int, int> GetSection();

        void SetSection(Tuple<int, int> section);

        void ScrollToTop();

        Task Open(string filePath, bool isPreApprovalFile);

        Task ReOpen(bool reloadViewerProperties);

        void Close(bool fireEvents = true);

        /// <summary>
        /// All three parameters are optional; the controller defaults to null and customTitle to
        /// the empty string.
        /// </summary>
        Task Save(ProgressDialogController controller = null, bool showController = true, string customTitle = "");

        string GetTextFromArea(int pageIndex, RectangleF rect);
    }
}

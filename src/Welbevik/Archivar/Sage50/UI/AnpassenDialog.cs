using Welbevik.Archivar.Auxiliary;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace Welbevik.Archivar.Sage50.UI
{
    public class AnpassenDialog : BaseDialog
    {
        private const string DialogTitle = "Anpassen";

        public AnpassenDialog()
        {
        }

        public bool Exists()
        {
            return WindowUtils.Exists(DialogTitle);
        }

        /// <summary>
        /// If the dialog is already open, it is confirmed with OK and true is returned at once.
        /// Otherwise open windows are closed, Extras and then Anpassen are opened, and the dialog
        /// is confirmed. Returns false if the dialog or its OK button is not found.
        /// </summary>
        public bool OpenAndCloseForGeneratingRegistryShortcuts()
        {
            if (CloseAnpassenDialog())
            {
                return true;
            }

            var mainWindow = GetMainWindow();

            if (mainWindow == null)
            {
                throw new SageUIException($"Anpassen-Fenster suchen: Das Hauptfenster '{SageWindow.InfoniqaWindowTitle}' wurde nicht gefunden");
            }

            var windowCondition = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window);
            var windows = mainWindow.FindAll(TreeScope.Descendants, windowCondition);

            // Every window found below the main window is asked to close, and errors from single
            // windows are ignored.
            if (windows.Count > 0)
            {
                foreach (AutomationElement window in windows)
                {
                    try
                    {
                        if (window.TryGetCurrentPattern(WindowPattern.Pattern, out object winPattern) && winPattern is WindowPattern pattern)
                        {
                            pattern.Close();
                        }
                    }
                    catch (Exception) { }
                }
            }

            OpenExtrasMenuItem(mainWindow);
            mainWindow = null;
            // The waits give the menu and then the dialog time to appear. The Anpassen item is
            // also searched again with retries.
            Task.Delay(100).Wait();

            OpenAnpassenMenuItem();
            Task.Delay(200).Wait();

            return CloseAnpassenDialog();
        }

        private void OpenExtrasMenuItem(AutomationElement window)
        {
            var condition = new AndCondition(
                new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.MenuItem),
                new PropertyCondition(AutomationElement.NameProperty, "Extras")
            );

            var extrasItem = window.FindFirst(TreeScope.Subtree, condition);

            if (extrasItem != null && extrasItem.TryGetCurrentPattern(ExpandCollapsePattern.Pattern, out object extrasPattern))
            {
                if (extrasPattern is ExpandCollapsePattern expandCollapse)
                {
                    expandCollapse.Expand();
                }
            }
        }

        private void OpenAnpassenMenuItem()
        {
            var anpassenItem = GetAnpassenWithRetry();

            if (anpassenItem != null && anpassenItem.TryGetCurrentPattern(InvokePattern.Pattern, out object anpassenPattern))
            {
                if (anpassenPattern is InvokePattern invoke)
                {
                    invoke.Invoke();
                }
            }
        }

        /// <summary>
        /// Looks up the item by AutomationId "32787" up to 21 times, 200 ms apart, which is about 4
        /// seconds. Returns null after that, and the item is then not invoked.
        /// </summary>
        private AutomationElement GetAnpassenWithRetry(int retry = 0)
        {
            var anpassenItem = GetMainWindow().FindFirst(TreeScope.Subtree, new AndCondition(
                new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.MenuItem),
                new PropertyCondition(AutomationElement.AutomationIdProperty, "32787")
            ));

            if (anpassenItem != null)
            {
                return anpassenItem;
            }

            if (retry < 20)
            {
                Thread.Sleep(200);
                return GetAnpassenWithRetry(retry + 1);
            }

            return null;
        }

        /// <summary>
        /// The OK button has AutomationId "1". Once a dialog handle is found, it is kept for the
        /// lifetime of this instance.
        /// </summary>
        private bool CloseAnpassenDialog()
        {
            var window = GetTargetWindow(DialogTitle);

            if (window != null)
            {
                var okButton = window.FindFirst(TreeScope.Subtree, new AndCondition(
                    new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button),
                    new PropertyCondition(AutomationElement.AutomationIdProperty, "1")
                ));

                if (okButton != null && okButton.TryGetCurrentPattern(InvokePattern.Pattern, out object okPattern) && okPattern is InvokePattern invoke)
                {
                    invoke.Invoke();
                    return true;
                }
            }

            return false;
        }
    }
}

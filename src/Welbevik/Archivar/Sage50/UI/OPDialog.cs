/*
 * Finds the "Offene Posten bearbeiten" window among the descendants of the main window and reads
 * its OpNr from an edit field. The found window is cached in the static _window, which all
 * instances share. Exists, OpNr and BuchungType therefore all use the same element until CleanUp
 * resets it.
 */
using System;
using System.Linq;
using System.Windows;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Accounting;
using System.Windows.Automation;

namespace Welbevik.Archivar.Sage50.UI
{
    public class OPDialog : BaseDialog
    {
        private const string DialogTitle = "Offene Posten bearbeiten";


        private static AutomationElement _window;

        public OPDialog()
        { }

        public static bool Exists
        {
            get { return CustomExists(); }
        }

        public string OpNr
        {
            get { return GetOpNr(); }
        }

        public SageBuchungType BuchungType
        {
            // Reads only the cached window. It returns Unbekannt until Exists or OpNr has located
            // the window, and Debitor when the title contains "Debitoren".
            get
            {
                if (_window?.Current.Name?.Contains("Debitoren") == true)
                    return SageBuchungType.Debitor;

                return SageBuchungType.Unbekannt;
            }
        }

        private string GetOpNr()
        {
            var targetWindow = GetOpWindow();
            if (targetWindow != null)
            {
                AutomationElement control = targetWindow.FindFirst(TreeScope.Descendants, new AndCondition(
                    new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Edit),
                    new PropertyCondition(AutomationElement.AutomationIdProperty, "1")));

                return GetText(control);
            }
            // Reached only when the main window is absent or no window title contains the dialog
            // title.
            throw new SageUIException($"Das Fenster 'Offene Posten bearbeiten' wurde nicht gefunden");
        }

        public void CleanUp()
        {
            // Clearing the cache makes the next lookup search the main window again instead of
            // returning the earlier element.
            _window = null;
        }

        private static bool CustomExists()
        {
            return GetOpWindow() != null;
        }

        private static AutomationElement GetOpWindow()
        {
            // Searches only when nothing is cached. The loop has no break, so when several window
            // titles contain the dialog title, the last one wins.
            if (_window == null)
            {
                var mainWindow = GetMainWindow();
                if (mainWindow != null)
                {
                    var propertyCondition = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window);

                    AutomationElementCollection windows = mainWindow.FindAll(TreeScope.Descendants, propertyCondition);
                    if (windows.Count > 0)
                    {
                        foreach (AutomationElement window in windows)
                        {
                            var title = window.Current.Name;
                            
                            if (title.Contains(DialogTitle))
                                _window = window;
                        }
                    }
                }
            }

            return _window;
        }
    }
}

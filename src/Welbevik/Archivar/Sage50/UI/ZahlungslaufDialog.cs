/*
 * Reads the number of a payment run, and optionally its Valuta date, from the "Zahlungsläufe
 * verwalten" window. GetPaymentRunId first tries the windows already open beneath it, via
 * GetFromOpenWindows. If that yields nothing, it opens the edit window itself, through the edit
 * button or by invoking the selected list entry, then reads the data and closes the window. The
 * Valuta date is read only when the constructor's includeValuta flag is set. It is stored in
 * ValutaDate as a side effect of reading PaymentRunId.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace Welbevik.Archivar.Sage50.UI
{
    public class ZahlungslaufDialog : BaseDialog
    {
        private const string DialogTitle = "Zahlungsläufe verwalten";
        private bool _includeValuta;

        public ZahlungslaufDialog(bool includeValuta = false)
        {
            _includeValuta = includeValuta;
        }

        public static bool Exists
        {
            get { return WindowUtils.Exists(DialogTitle); }
        }

        public string PaymentRunId
        {
            get { return GetPaymentRunId(); }
        }
        /// <summary>
        /// Set only while PaymentRunId is read with includeValuta on. Otherwise it keeps its
        /// earlier value, which is null on a new instance.
        /// </summary>
        public string ValutaDate { get ; private set; } 

        private string GetPaymentRunId()
        {
            const string EditWindowTitle = "Zahlungslauf bearbeiten";
            const string DocumentNrWindowTitle = "Zahlungslauf - Nr. ";

            var targetWindow = GetTargetWindow(DialogTitle, false);
            if (targetWindow != null)
            {
                var result = GetFromOpenWindows(targetWindow, DocumentNrWindowTitle, EditWindowTitle);
                // Null and blank results both lead to opening the edit window.
                if (string.IsNullOrWhiteSpace(result))
                {
                    var editButtonCondition = new AndCondition(new PropertyCondition(AutomationElement.AutomationIdProperty, "1153"), new PropertyCondition(AutomationElement.ControlTypeProperty,
                        ControlType.Button));
                    // Invoking this button should open the "Zahlungslauf bearbeiten" window that
                    // is looked up after the wait.
                    var editButton = targetWindow.FindFirst(TreeScope.Descendants, editButtonCondition);
                    if (editButton != null)
                    {
                        object pattern;

                        if (editButton.TryGetCurrentPattern(InvokePattern.Pattern, out pattern))
                        {
                            var invokePattern = pattern as InvokePattern;

                            if (invokePattern != null)
                                invokePattern.Invoke();
                        }
                    }
                    else
                    {
                        // Without the edit button, the first selected list item is invoked. The
                        // break stops the loop after it, so at most one entry is opened.
                        var listItemCondition = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.ListItem);
                        var listItems = targetWindow.FindAll(TreeScope.Descendants, listItemCondition);
                        foreach (AutomationElement item in listItems)
                        {
                            object pattern;
                            if (item.TryGetCurrentPattern(SelectionItemPattern.Pattern, out pattern))
                            {
                                var selectionItemPattern = pattern as SelectionItemPattern;
                                if (selectionItemPattern != null)
                                {
                                    if (selectionItemPattern.Current.IsSelected)
                                    {
                                        if (item.TryGetCurrentPattern(InvokePattern.Pattern, out pattern))
                                        {
                                            var invokePattern = pattern as InvokePattern;
                                            if (invokePattern != null)
                                                invokePattern.Invoke();
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // A single fixed wait of 100 ms. If the edit window has not appeared by then,
                    // editWindow is null and the method returns string.Empty.
                    Task.Delay(100).Wait();
                    var propertyCondition = new AndCondition(new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window), new PropertyCondition(AutomationElement.NameProperty,
                        EditWindowTitle));
                    var editWindow = targetWindow.FindFirst(TreeScope.Descendants, propertyCondition);

                    if (editWindow != null)
                    {
                        // The data is read before the window is closed, because it comes from that
                        // window's elements.
                        var data = GetEditWindowData(editWindow);

                        // close the window
                        object pattern;
                        if (editWindow.TryGetCurrentPattern(WindowPattern.Pattern, out pattern))
                        {
                            var windowPattern = pattern as WindowPattern;

                            if (windowPattern != null)
                                windowPattern.Close();
                        }

                        return data;
                    }
                }
                else
                {
                    return result;
                }
            }

            // Also the result when the management window itself is not found.
            return string.Empty;
        }

        /// <summary>
        /// In this window the Valuta date is an Edit control read through GetText. The run number
        /// is the Name of the Text element with AutomationId "1189".
        /// </summary>
        private string GetEditWindowData(AutomationElement window)
        {
            if (_includeValuta)
            {
                var valutaControl = window.FindFirst(TreeScope.Descendants, new AndCondition(
                        new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Edit),
                        new PropertyCondition(AutomationElement.AutomationIdProperty, "1032")));

                ValutaDate = GetText(valutaControl);
            }

            return window.FindFirst(TreeScope.Descendants, new AndCondition(
                    new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Text),
                    new PropertyCondition(AutomationElement.AutomationIdProperty, "1189"))).Current.Name;

        }

        /// <summary>
        /// Visits descendant windows in FindAll order and returns at the first recognised one,
        /// closing every other window it meets before that. Windows after the match are left
        /// untouched, and null is returned when none matches.
        /// </summary>
        private string GetFromOpenWindows(AutomationElement targetWindow, string documentNrWindowTitle, string editWindowTitle)
        {
            var windowCondition = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window);
            AutomationElementCollection windows = targetWindow.FindAll(TreeScope.Descendants, windowCondition);
            if (windows.Count > 0)
            {
                foreach (AutomationElement window in windows)
                {
                    var title = window.Current.Name;
                    object pattern;

                    // The number is the title with its prefix removed, so "Zahlungslauf - Nr. 42"
                    // gives "42". Here the Valuta date is the Name of a Text element, not the
                    // value of an Edit control.
                    if (title.StartsWith(documentNrWindowTitle))
                    {
                        if (_includeValuta)
                        {
                            var valutaControl = window.FindFirst(TreeScope.Descendants, new AndCondition(
                                new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Text),
                                new PropertyCondition(AutomationElement.AutomationIdProperty, "1032")));
                            ValutaDate = valutaControl.Current.Name;
                        }
                        return title.Replace(documentNrWindowTitle, string.Empty);
                    }
                    else if (title == editWindowTitle)
                    {
                        return GetEditWindowData(window);
                    }
                    else
                    {
                        if (window.TryGetCurrentPattern(WindowPattern.Pattern, out pattern))
                        {
                            var windowPattern = pattern as WindowPattern;

                            if (windowPattern != null)
                                windowPattern.Close();
                        }
                    }
                }
            }
            return null;
        }
    }
}

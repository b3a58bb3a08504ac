using System.Threading;
using System.Windows.Automation;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Scan;

namespace Welbevik.Archivar.Sage50.UI
{
    public class BankverbindungDialog : BaseDialog
    {
        private const string DialogTitle = "Bankverbindung";

        public BankverbindungDialog()
        {
        }

        public static bool Exists => WindowUtils.Exists(DialogTitle);

        /// <summary>
        /// Write-only. Setting it fills the open Bankverbindung dialog and throws SageUIException
        /// if the dialog or a needed field is missing.
        /// </summary>
        public QrCodeScanResult QR
        {
            set
            {
                var window = GetTargetWindow(DialogTitle);

                if (window == null)
                {
                    throw new SageUIException("Fenster 'Bankverbindung' wurde nicht gefunden");
                }

                // The SQL variant of the dialog is recognised by this named text box, and the
                // other variant uses numeric AutomationIds.
                var isSqlMandant = GetFirstById(window, "ESRTeilnehmernummerKreditorTextBox") != null;

                // The payment type is set before the text fields. The item selected is always "QR
                // mit Referenz", and ReferenceType appears only in the error text.
                SetZahlungsartValue(window, isSqlMandant, value.ReferenceType);

                if (isSqlMandant)
                {
                    // In both variants QrIban goes into the account field, and then focus moves to
                    // the second field.
                    SetTextValues(window, "KontoNummerTextBox", "BankAdresseTextBox", value.QrIban, "Kontonummer", "Bankadresse");
                    return;
                }

                SetTextValues(window, "1053", "1043", value.QrIban, "IBAN-Konto", "ESR ID (2. Zugriff)");
            }
        }

        /// <summary>
        /// Writes the value and then focuses a second box. Each missing box throws, naming the
        /// caption text when one is given, otherwise the id. SetText does nothing if the element
        /// has no ValuePattern.
        /// </summary>
        private void SetTextValues(AutomationElement window, string mainValueId, string focusTextboxId, string value, string mainValueFailedText = null, string focusTextboxFailedText = null)
        {
            var element = GetFirstById(window, mainValueId);

            if (element != null)
            {
                SetText(element, value);
            }
            else
            {
                throw new SageUIException($"Texteingabe '{(!string.IsNullOrEmpty(mainValueFailedText) ? mainValueFailedText : mainValueId)}' wurde nicht gefunden");
            }

            element = GetFirstById(window, focusTextboxId);

            if (element != null)
            {
                element.SetFocus();
            }
            else
            {
                throw new SageUIException($"Texteingabe '{(!string.IsNullOrEmpty(focusTextboxFailedText) ? focusTextboxFailedText : focusTextboxId)}' wurde nicht gefunden");
            }
        }

        private void SetZahlungsartValue(AutomationElement window, bool isSqlMandant, string zahlungsart)
        {
            AutomationElement element; 

            if (isSqlMandant)
            {
                element = GetFirstById(window, "ZahlungsartComboBox");
            }
            else
            {
                element = GetFirstById(window, "1213");               
            }

            if (element == null)
            {
                throw new SageUIException("Das Eingabefeld 'Zahlungsart' wurde nicht gefunden");
            }

            var zahlungsArtItem = GetComboboxItemWithRetry(element, isSqlMandant);

            if (zahlungsArtItem == null)
            {
                throw new SageUIException($"Die Zahlungsart '{zahlungsart}' wurde nicht gefunden");
            }

            if (zahlungsArtItem.TryGetCurrentPattern(SelectionItemPattern.Pattern, out object itemPattern) && itemPattern is SelectionItemPattern itemSelect)
            {
                itemSelect.Select();
            }

            // In the non-SQL variant the item is also invoked after it is selected.
            if (!isSqlMandant && zahlungsArtItem.TryGetCurrentPattern(InvokePattern.Pattern, out object invokePattern) && invokePattern is InvokePattern invoke)
            {
                invoke.Invoke();
            }
        }

        /// <summary>
        /// In the SQL variant the item name includes its code and is searched only among direct
        /// children. Otherwise the plain name is searched in the whole subtree. There are at most
        /// three lookups, 200 ms apart, and the box is expanded before each retry.
        /// </summary>
        private AutomationElement GetComboboxItemWithRetry(AutomationElement box, bool isSqlMandant, int retry = 0)
        {
            var itemScope = TreeScope.Children;
            var itemName = "[10, QR mit Referenz]";

            if (!isSqlMandant)
            {
                itemName = "QR mit Referenz";
                itemScope = TreeScope.Subtree;
            }


            // For direct sql access the list is active without extra expand
            var item = box.FindFirst(itemScope, new PropertyCondition(AutomationElement.NameProperty, itemName));

            if (item != null)
            {
                return item;
            }

            if (retry < 2)
            {
                // For non sql the list is expanded and must be extracted
                if (box != null && box.TryGetCurrentPattern(ExpandCollapsePattern.Pattern, out object expandPattern) && expandPattern is ExpandCollapsePattern expandCollapse)
                {
                    expandCollapse.Expand();

                    var expandedItem = box.FindFirst(itemScope, new PropertyCondition(AutomationElement.NameProperty, itemName));

                    if (expandedItem != null)
                    {
                        return expandedItem;
                    }
                }

                Thread.Sleep(200);
                return GetComboboxItemWithRetry(box, isSqlMandant, retry + 1);
            }

            return null;
        }
    }
}

using System;
using System.Windows.Automation;

namespace Welbevik.Archivar.Sage50.UI
{
    public class BaseDialog
    {
        /// <summary>
        /// Cached handle of the target dialog. Zero means it has not been found yet.
        /// </summary>
        protected IntPtr _windowHandle;

        public BaseDialog()
        {
        }

        /// <summary>
        /// Returns null when no matching Sage or Infoniqa process is running.
        /// </summary>
        protected static AutomationElement GetMainWindow()
        {
            var process = SageWindow.FindRunningProcess();

            if (process != null)
            { 
                return AutomationElement.FromHandle(process.MainWindowHandle);
            }

            return null;
        }

        /// <summary>
        /// The handle is looked up by title only when none is cached or resetHandle is set.
        /// Otherwise the cached handle is used even if the window has closed.
        /// </summary>
        protected AutomationElement GetTargetWindow(string dialogTitle, bool resetHandle = false)
        {
            if (_windowHandle == IntPtr.Zero || resetHandle == true)
            {
                _windowHandle = WindowUtils.GetWindowHandle(dialogTitle);
            }

            if (_windowHandle != IntPtr.Zero)
            {
                return AutomationElement.FromHandle(_windowHandle);
            }

            return null;
        }

        /// <summary>
        /// Returns null when the element is null or has no ValuePattern.
        /// </summary>
        protected string GetText(AutomationElement textBox)
        {
            if (textBox != null && textBox.TryGetCurrentPattern(ValuePattern.Pattern, out object textPattern) && textPattern is ValuePattern elementText)
            {
                return elementText.Current.Value;
            }

            return null;
        }

        protected void SetText(AutomationElement textBox, string text)
        {
            if (textBox != null && textBox.TryGetCurrentPattern(ValuePattern.Pattern, out object textPattern) && textPattern is ValuePattern elementText)
            {
                elementText.SetValue(text);
            }
        }

        /// <summary>
        /// Searches by AutomationId anywhere below the window and returns only the first hit, or
        /// null.
        /// </summary>
        protected AutomationElement GetFirstById(AutomationElement window, string id)
        {
            return window.FindFirst(TreeScope.Subtree, new PropertyCondition(AutomationElement.AutomationIdProperty, id));
        }
    }
}

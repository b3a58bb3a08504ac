/*
 * Header part of the window that shows an update indicator on the settings button. At construction
 * it registers with the Mediator for the new-version token. The flag it keeps from those messages
 * is passed to the settings dialog when that dialog opens.
 */
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.ViewModels;

namespace Welbevik.Archivar.UI.Views
{
    public partial class SectionRightPartView
    {
        public SectionRightPartView()
        {
            InitializeComponent();
            Register();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var settingsDialog = new SettingsDialog(_isNewArchivarVersionAvailable);
            settingsDialog.ShowDialog();
        }

        #region Mediator
        private bool _isNewArchivarVersionAvailable = false;
        /// <summary>
        /// Only a boxed bool true counts as an available update. False, null or any other payload
        /// hides the icon and clears the flag.
        /// </summary>
        private void SectionRight_OnNewArchivarVersionAvailable(object args)
        {
            if (args is bool && (bool)args == true)
            {
                _isNewArchivarVersionAvailable = true;
                updateIcon.Visibility = System.Windows.Visibility.Visible;
                btnSettings.ToolTip = "Einstellungen (Update verfügbar)";
            }
            else
            {
                _isNewArchivarVersionAvailable = false;
                updateIcon.Visibility = System.Windows.Visibility.Collapsed;
                btnSettings.ToolTip = "Einstellungen";
            }
        }

        private void Register()
        {
            // Registration happens in the constructor, so the view receives notifications from
            // creation onwards.
            Mediator.Register(MediatorToken.NewArchivarVersionAvailable(), SectionRight_OnNewArchivarVersionAvailable);
        }

        private void Unregister()
        {
            Mediator.Unregister(MediatorToken.NewArchivarVersionAvailable(), SectionRight_OnNewArchivarVersionAvailable);
        }
        #endregion
    }
}

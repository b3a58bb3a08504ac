/*
 * Code-behind for the section processing panel, whose data context comes from the view model
 * locator. It exposes two bool dependency properties, both defaulting to false. A command and the
 * Return key both push the document identifier text box's current text into its binding source
 * explicitly, instead of waiting for the binding's normal update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Welbevik.Archivar.UI.ViewModels;
using Welbevik.Framework.UI.Commands;

namespace Welbevik.Archivar.UI.Views
{
    public partial class SectionProcessingView
    {
        public SectionProcessingView()
        {
            InitializeComponent();
            DataContext = new ViewModelLocator().SectionProcessing;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public static readonly DependencyProperty IsArchivedMandantProperty =
            DependencyProperty.Register("IsArchivedMandant", typeof(bool), typeof(SectionProcessingView), new PropertyMetadata(false));

        public bool IsArchivedMandant
        {
            get { return (bool)GetValue(IsArchivedMandantProperty); }
            set { SetValue(IsArchivedMandantProperty, value); }
        }

        public static readonly DependencyProperty IsInputEnabledProperty =
            DependencyProperty.Register("IsInputEnabled", typeof(bool), typeof(SectionProcessingView), new PropertyMetadata(false));

        public bool IsInputEnabled
        {
            get { return (bool)GetValue(IsInputEnabledProperty); }
            set { SetValue(IsInputEnabledProperty, value); }
        }

        /// <summary>
        /// Each read of the property builds a new RelayCommand, and every instance calls the same
        /// explicit source update.
        /// </summary>
        public ICommand DocIdSubmitCommand => new RelayCommand(a => UpdateBelegNr());

        private void UpdateBelegNr()
        {
            var be = documentIdentifierTextBox.GetBindingExpression(TextBox.TextProperty);
            // Writes the text box's current text to the bound source immediately.
            be.UpdateSource();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled stops Return from being processed further before the
                // value is committed.
                e.Handled = true;
                UpdateBelegNr();
            }
        }
    }
}

/*
 * Code-behind for a user control that loads its start document by calling the SectionOpenViewModel
 * held in its DataContext; the template override only calls the base.
 */
using System.Windows.Controls;

using Welbevik.Archivar.UI.ViewModels;

namespace Welbevik.Archivar.UI.Views {
    /// <summary>
    /// Interaction logic for SectionOpenView.xaml
    /// </summary>
    public partial class SectionOpenView : UserControl {
        public SectionOpenView() {
            InitializeComponent();
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
        }

        public void LoadStartDocument() {
            // DataContext must already be a SectionOpenViewModel here; otherwise the as-cast
            // yields null.
            SectionOpenViewModel vm = (this.DataContext as SectionOpenViewModel);
            vm.LoadStartDocument();
        }
    }
}

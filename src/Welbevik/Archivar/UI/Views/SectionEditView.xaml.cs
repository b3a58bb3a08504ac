/*
 * Code-behind for the section editing panel, which connects the shared PDF editor in the main
 * window's preview pane to the section edit view model. OnApplyTemplate must run before
 * UserControl_Loaded, because it finds the main window, takes its PDF editor and view model, and
 * subscribes to page-tag and view model changes. Loaded then subscribes to area selections and
 * asks the section open view to load the start document. A selected rectangle starts a region
 * scan. A bare page click is handled by whichever toolbar command is active, and then that command
 * is reset.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Archivar.UI.Models;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.PdfView;
using Welbevik.Archivar.UI.ViewModels;
using Rect = System.Windows.Rect;

namespace Welbevik.Archivar.UI.Views
{
    public partial class SectionEditView
    {
        /// <summary>
        /// Shared editor owned by the main window's preview pane; set in OnApplyTemplate and used
        /// by every handler below.
        /// </summary>
        private PdfEditor _pdfEditor;

        public SectionEditView()
        {
            InitializeComponent();
            // The view binds to its own members, so XAML reaches the view model through the
            // ViewModel property.
            DataContext = this;            
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            MainWindow mainWindow = VisualTreeHelperEx.FindParent<MainWindow>(this);
            _pdfEditor = mainWindow.previewPane.pdfEditor;

            ViewModel = new ViewModelLocator().SectionEdit;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            _pdfEditor.FirstLastPageSelected += _pdfEditor_FirstLastPageSelected;
        }        

        /// <summary>
        /// Page numbers arrive zero-based and are shown one-based, so FirstPage 0 displays "1". A
        /// negative value or null args clears the badge.
        /// </summary>
        private void _pdfEditor_FirstLastPageSelected(object sender, FirstLastPageSelectedEventArgs e)
        {
            if (e == null)
            {
                FirstPageBadge.Badge = "";
                LastPageBadge.Badge = "";
            }
            else
            {
                if (e.FirstPage < 0)
                    FirstPageBadge.Badge = "";
                else
                    FirstPageBadge.Badge = (e.FirstPage + 1).ToString();

                if (e.LastPage < 0)
                    LastPageBadge.Badge = "";
                else
                    LastPageBadge.Badge = (e.LastPage + 1).ToString();
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reuses the menu-closed logic so the action button's checked state follows command
            // changes made elsewhere, but only while the button is visible.
            if (e.PropertyName == nameof(SectionEditViewModel.ActiveToolBarCommand) && ActionButton.Visibility == Visibility.Visible)
            {
                ContextMenu_Closed(null, null);
            }
            else if (e.PropertyName == nameof(SectionEditViewModel.IsScanning))
            {
                var mainWindow = VisualTreeHelperEx.FindParent<MainWindow>(this);
                if (mainWindow != null)
                {
                    if (ViewModel.IsScanning)
                    {
                        // ForceCursor makes the wait cursor override cursors set by child elements
                        // until scanning ends.
                        mainWindow.ForceCursor = true;
                        mainWindow.Cursor = Cursors.Wait;
                    }
                    else
                    {
                        mainWindow.ForceCursor = false;
                        mainWindow.Cursor = Cursors.Arrow;
                    }
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {            
            // Relies on _pdfEditor having already been set by OnApplyTemplate.
            _pdfEditor.AreaSelected += PdfEditor_AreaSelected;

            ToolBarView toolBarView = VisualTreeHelperEx.FindParent<ToolBarView>(this);
            SectionOpenView sectionOpenView = VisualTreeHelperEx.GetVisualChild<SectionOpenView>(toolBarView);
            sectionOpenView.LoadStartDocument();
        }

        public SectionEditViewModel ViewModel { get; private set; }

        private async void PdfEditor_AreaSelected(object sender, AreaSelectedEventArgs e)
        {
            // A rectangle means a region was dragged. No rectangle means a plain page click,
            // handled according to the active toolbar command.
            if (e.Rectangle.HasValue)
            {
                // The editor reports the rectangle at the current zoom, while the scan expects
                // unzoomed page coordinates.
                Rectangle rect = GetRectangleFromRectWithoutZoom(e.Rectangle.Value, e.ZoomFactor);
                await ViewModel.ScanAsync(e.PageNr, rect);
            }
            else
            {
                if (ViewModel.ActiveToolBarCommand == ToolbarBarCommandEnum.FirstPageSelection)
                    _pdfEditor.SetFirstPageTag(e.PageNr);
                else if (ViewModel.ActiveToolBarCommand == ToolbarBarCommandEnum.LastPageSelection)
                    _pdfEditor.SetLastPageTag(e.PageNr);
                else if (ViewModel.ActiveToolBarCommand == ToolbarBarCommandEnum.RemovePageSelection || e.CustomValues == "removePage")
                    _pdfEditor.RemovePage(e.PageNr);                
                else if (ViewModel.ActiveToolBarCommand == ToolbarBarCommandEnum.SelectQrCode)
                {
                    // Rendering runs off the UI thread so the window stays responsive.
                    var bmp = await System.Threading.Tasks.Task.Run(() => _pdfEditor.GetPageAsBitmap(e.PageNr));
                    var result = await ViewModel.ScanQrCode(_pdfEditor.FilePath, e.PageNr, bmp, false);
                    // If no code is found, it retries on a render without embedded images, passing
                    // true to mark this second attempt.
                    if (result == ScanQrCodeResultEnum.NoCodeFound)
                    {
                        var bmpWithoutImages = await System.Threading.Tasks.Task.Run(() => _pdfEditor.GetBitmapFromLoadedPDFWithoutImages(e.PageNr));
                        result = await ViewModel.ScanQrCode(_pdfEditor.FilePath, e.PageNr, bmpWithoutImages, true);
                    }
                }

                // Every page click ends the active tool, so each selection command applies to one
                // click. Region scans do not reset it.
                ViewModel.ActiveToolBarCommand = ToolbarBarCommandEnum.None;
            }
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            ActionButton.ContextMenu.Visibility = Visibility.Visible;
            ActionButton.ContextMenu.PlacementTarget = sender as ToggleButton;
            ActionButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Also called directly with null arguments, because only the active command is read. The
        /// button stays checked while a selection tool from its menu remains active.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e )
        {
            switch (ViewModel.ActiveToolBarCommand)
            {
                case ToolbarBarCommandEnum.SelectInvoiceNr:
                case ToolbarBarCommandEnum.SelectCost:
                case ToolbarBarCommandEnum.SelectQrCode:
                    ActionButton.IsChecked = true;
                    break;
                default:
                    ActionButton.IsChecked = false;
                    break;
            }            
        }

        private Rectangle GetRectangleFromRectWithoutZoom(Rect rect, double zoomFactor)
        {
            // Each value is divided by the zoom and truncated. Rect(150, 75, 301, 60) at zoom 1.5
            // gives X 100, Y 50, Width 200 (from 200.67) and Height 40.
            return new Rectangle()
            {
                X = (int)(rect.X / zoomFactor),
                Y = (int)(rect.Y / zoomFactor),
                Width = (int)(rect.Width / zoomFactor),
                Height = (int)(rect.Height / zoomFactor)
            };
        }
    }
}

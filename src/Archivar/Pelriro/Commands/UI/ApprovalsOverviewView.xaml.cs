using Autofac;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Pelriro.Auxiliary;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UIServices;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Brushes = System.Windows.Media.Brushes;
using Syncfusion.UI.Xaml.Controls.DataPager;
using Archivar.Pelriro.Commands.UI.Auxiliary;
using Image = System.Windows.Controls.Image;
using System.Threading.Tasks;
using IContainer = Autofac.IContainer;

namespace Archivar.Pelriro.Commands.UI
{
    [SuppressMessage("Usage", "CA1001:Typen, welche über IDisposable-Member verfügen, müssen ebenfalls IDisposable implementieren", Justification = "Window wird beim Schließen automatisch aufgeräumt")]
    public partial class ApprovalsOverviewView : MetroWindow, IArchivarPelriroWindowBase
    {
        #region Fields
        /// <summary>
        /// Stays null until SetDataContext runs; handlers that use vm without a null check depend
        /// on that call happening before the window is shown.
        /// </summary>
        private ApprovalsOverviewViewModel vm;
        private readonly string _mandantPath;
        private readonly string _passwd;
        private readonly bool _fullOverview;
        private readonly Welbevik.Archivar.Sage50.Auxiliary.LogWriter _logWriter;
        private readonly string? _localFilePath;
        /// <summary>
        /// Holds the last sorted member and its direction. The default key is null, so the first
        /// click on any column sorts ascending.
        /// </summary>
        private KeyValuePair<string, ListSortDirection> _lastSort;
        #endregion
        #region Constructor

        public ApprovalsOverviewView(string mandantPath, string passwd, bool fullOverview, Welbevik.Archivar.Sage50.Auxiliary.LogWriter logWriter, string? localFilePath = null)
        {
            InitializeComponent();

            // Keeps MahApps dialogs below the title bar so the window can still be moved while a
            // dialog is shown.
            this.ShowDialogsOverTitleBar = false;

            _mandantPath = mandantPath;
            _passwd = passwd;
            _fullOverview = fullOverview;
            _logWriter = logWriter;
            _localFilePath = localFilePath;
        }

        #endregion

        #region Event Methods


        /// <summary>
        /// Öffnet das Suchfeld wenn der User im Fenster Strg+S drückt.
        /// </summary>
        private void MetroWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.S && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                txtSearch.Focus();
        }

        /// <summary>
        /// Auf- und zuklappen aller expandierten Zeilen.
        /// </summary>
        private void btnCollapseExpand_Click(object sender, RoutedEventArgs e)
        {
            if (icoCollapseExpand.Kind == PackIconMaterialKind.ChevronDoubleDown)
            {
                ExpandAllRows();
            }
            else
            {
                CollapseAllRows();
            }
        }

        /// <summary>
        /// Öffnet das Beleg in Archivar, je nach das was der User für den Link geklickt hat.
        /// </summary>
        private async void RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The wait cursor is reset in finally, so it is also restored when a viewmodel
                // action throws. Such exceptions are swallowed here.
                Cursor = Cursors.Wait;

                // Tag = WorkflowId, da sich mehrere Belege in einem WorkflowInfo (Hierachielevel) befinden können
                if (sender is FrameworkContentElement fce && fce.Tag != null && int.TryParse(fce.Tag.ToString(), out int wfID))
                {
                    // NavigateUri is used only as an action key that the XAML hyperlinks set;
                    // nothing is navigated.
                    if (e.Uri.OriginalString == "ArchivarOpenFile")
                    {
                        vm.OpenPreApprovalFileInArchivar(wfID);
                    }
                    else if (e.Uri.OriginalString == "CommentCompleted")
                    {
                        await vm.CompleteComment(wfID);
                    }
                    else if (e.Uri.OriginalString == "ResetComment")
                    {
                        await vm.ResetComment(wfID);
                    }
                }
            }
            catch
            {
               // nichts tun
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Falls das Fenster seine Größe ändert, wird die sich Spaltenbreite dynamisch ändern.
        /// </summary>
        private void MetroWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (grdApprovals.Columns.Count > 0)
            {
                // Index 2 assumes the three-column layout defined in the XAML. Adding or
                // reordering columns moves the star column.
                DataGridColumn? col = grdApprovals.Columns[2]; // Spalte "Häufigkeit"
                if (col != null)
                {
                    // muss gemacht werden, wenn man auf den oberen Rand fährt wirkt sich sonst der SizeChange-Event nicht auf die Spalte aus
                    Dispatcher.InvokeAsync(() =>
                    {
#pragma warning disable WPF0041, S1121
                        // Setting SizeToCells and then Star forces a fresh measure; setting Star
                        // alone would not change anything when the width is already Star.
                        col.Width = DataGridLength.SizeToCells;
                        col.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
#pragma warning restore WPF0041, S1121
                        grdApprovals.UpdateLayout();
                    });
                }
            }
        }

        /// <summary>
        /// Lädt die Vorgänge nachdem der MainWindow geladen wurde, wenn NICHT als modales Fenster aufgerufen wurde.
        /// Das haben wir damit wenn das Mainwindow angezeigt wird es direkt mit GUI Bindings befüllt wird und zudem kein Delay durch Laden vorhanden ist.
        /// Ansonsten wirkt es sich nicht aus wo dieser Call platziert ist (im Constructor auch nicht).
        /// </summary>
        [SuppressMessage("?", "S1172", Justification = "Standard-Parameter!")]
        [SuppressMessage("?", "S6966", Justification = "CA -> nicht möglich!")]
        private void MetroWindow_ContentRendered(object sender, EventArgs e)
        {            
            // Loading runs off the UI thread so the first frame is shown before data arrives. Any
            // exception in this task is not observed.
            Task.Run(async () =>
            {
                await vm.InitalizeArchivarSettingsAndInfos();
            });
        }

        /// <summary>
        /// Falls sich die Einstellungen beim Dropdown ändern, wird die DataPager-Einstellung angepasst.
        /// </summary>
        [SuppressMessage("?", "S1172", Justification = "Standard-Parameter!")]
        [SuppressMessage("?", "SA1600", Justification = "Standard-Parameter!")]
        private void cboPaging_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dataPager != null)
            {
                if (cboPaging.SelectedValue is int cboValue && cboValue > 0)
                {
                    if (dataPager.PageSize != cboValue)
                    {
                        // The old index is read before MoveToFirstPage. When already on page 0 no
                        // PageIndexChanged event fires, so the count text is refreshed by hand.
                        int pageIndex = dataPager.PageIndex;

                        dataPager.PageSize = cboValue;
                        dataPager.MoveToFirstPage();
                        if (pageIndex <= 0)
                            SetCountText(0);
                    }
                }
            }
        }

        /// <summary>
        /// Event Aufruf beim Klick auf eine sortierbare Spalte.
        /// </summary>
        [SuppressMessage("?", "S1172", Justification = "Standard-Parameter!")]
        [SuppressMessage("?", "SA1600", Justification = "Standard-Parameter!")]
        private void grdApprovals_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Dynamisches Sorting tut nicht, da Objekt statt Zahlen evaluiert wird -> deshalb eigene Logik

            if (e?.Column != null && e.Column.CanUserSort)
            {
                if (vm?.ApprovalData != null)
                {
                    // Sort direction
                    if (e.Column.SortMemberPath != _lastSort.Key)
                    {
                        // A different column always starts ascending; clicking the same column
                        // again toggles the direction.
                        _lastSort = new KeyValuePair<string, ListSortDirection>(e.Column.SortMemberPath, ListSortDirection.Ascending);
                    }
                    else
                    {
                        _lastSort = new KeyValuePair<string, ListSortDirection>(_lastSort.Key, _lastSort.Value == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);
                    }

                    // Stop Default Sorting
                    e.Handled = true;

                    vm.ResortColumns(_lastSort.Key, _lastSort.Value == ListSortDirection.Ascending);

                    // trotzdem den Sortierpfeil setzen
                    foreach (DataGridColumn column in grdApprovals.Columns)
                        column.SortDirection = null;
                    e.Column.SortDirection = _lastSort.Value;
                }
            }
        }

        /// <summary>
        /// falls der Index geändert wird (nächste Page) wird der Paging-Text neu gesetzt.
        /// </summary>
        private void dataPager_PageIndexChanged(object sender, PageIndexChangedEventArgs e)
        {
            SetCountText(e.NewPageIndex);

            // oben scrollen
            try
            {
                // Items is empty on an empty page, and the catch absorbs the out-of-range
                // exception from that case.
                grdApprovals.ScrollIntoView(grdApprovals.Items[0]);
            }
            catch
            {
                // egal
            }
        }

        /// <summary>
        /// Setzt den Counter-Text falls sich die Daten ändern.
        /// </summary>
        [SuppressMessage("?", "SA1600", Justification = "Standard-Parameter!")]
        private void grdApprovals_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            SetCountText(dataPager.PageIndex);
        }

        /// <summary>
        /// Falls im Grid auf einen Messagenbutton oder Zeile geklickt wird, wird das Klick-Event ausgelöst.
        /// Dies passiert nicht automatisch da der wichtige Command manuell in den Button gebunden ist. (/mit DataTemplate in dem Grid.)
        /// </summary>
        [SuppressMessage("?", "IDE0060", Justification = "Standard-Parameter!")]
        [SuppressMessage("?", "SA1600", Justification = "Standard-Parameter!")]
        private void grdApprovals_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets image buttons in cell templates run their command on a single click instead of
            // the first click only selecting the row.
            if (e.OriginalSource is Image image && image.Name == "OpenDocument")
            {
                if (image.TemplatedParent is Button button)
                {
                    button.Command.Execute(button.CommandParameter);
                    e.Handled = true;
                }
            }
            else if (e.OriginalSource is Border border && border.TemplatedParent != null)
            {
                var row = border.TemplatedParent as DataGridRow;
                if (row != null)
                {
                    // wenn auf die Zeile geklickt wird, kann auf den Claim geklickt werden -> deshalb nicht handeln (position und action direkt auf der Zeile)!
                    grdApprovals.SelectedItem = row.DataContext;
                }
            }
        }

        /// <summary>
        /// Speichert beim Schließen des Views die ApprovalOverview-Einstellungen
        /// </summary>
        private async void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing does not wait for the await, so the window may already be gone while the
            // settings are still being saved.
            if (!e.Cancel && vm != null)
                await vm.SaveOverviewSettingsAsync();
        }


        #endregion
        #region Win32 methods

        /// <summary>
        /// Setzt den DataContext für das View.
        /// </summary>
        /// <param name="container">Der Container der Applikation.</param>
        [SuppressMessage("?", "CA1031:Keine allgemeinen Ausnahmetypen abfangen", Justification = "wenn was schief geht, will ich eine Exception")]
        [SuppressMessage("Usage", "S112:Allgemeine Ausnahmen sollten niemals ausgelöst werden.", Justification = "CA")]
        [SuppressMessage("Usage", "S6934:A set of predefined Exceptions are expected to be thrown when some arguments are null.", Justification = "CA")]
        [SuppressMessage("?", "S6966", Justification = "CA -> nicht möglich!")]
        [SuppressMessage("?", "S3359", Justification = "CA -> nicht möglich!")]
        public void SetDataContext(IContainer container)
        {
            // A null container or a failed resolve stops creation with an exception; the viewmodel
            // is never built with missing services.
            IDocumentService documentService = container?.Resolve<IDocumentService>() ?? throw new ArgumentNullException("DocumentService konnte nicht geladen werden!");
            ISettings settings = container?.Resolve<ISettings>() ?? throw new ArgumentNullException("ISettings konnte nicht geladen werden!");
            IDialogService dialogService = container?.Resolve<IDialogService>() ?? throw new ArgumentNullException("DialogService konnte nicht geladen werden!");
            IExternWebservice externWebservice = container?.Resolve<IExternWebservice>() ?? throw new ArgumentNullException("ExternWebservice konnte nicht geladen werden!");
            IJsonFileService jsonFileService = container?.Resolve<IJsonFileService>() ?? throw new ArgumentNullException("JsonFileService konnte nicht geladen werden!");
            ILicenseService licenseService = container?.Resolve<ILicenseService>() ?? throw new ArgumentNullException("LicenseService konnte nicht geladen werden!");

            vm = new ApprovalsOverviewViewModel(
                _mandantPath,
                _passwd,
                _fullOverview,
                _logWriter,
                settings,
                documentService,
                dialogService,
                externWebservice,
                jsonFileService,
                licenseService,
                _localFilePath);

            // EVENTS
            vm.PelriroCompleted += Vm_PelriroCompleted;
            // The viewmodel may raise these events from other threads, so the handlers go through
            // Dispatcher.InvokeAsync.
            vm.RestartApprovalProcessStarted += Vm_RestartApprovalProcessStarted;
            vm.ExpandAllRows += Vm_ExpandAllRows;
            vm.CollapseAllRows += Vm_CollapseAllRows;

            vm.RequestCloseDialog += DialogResultEvent;

            DataContext = vm;
        }
        private void Vm_CollapseAllRows(object? sender, EventArgs e)
        {
            CollapseAllRows();
        }

        private void Vm_ExpandAllRows(object? sender, EventArgs e)
        {
            ExpandAllRows();
        }

        [SuppressMessage("?", "IDE0060", Justification = "Standard-Parameter!")]
        [SuppressMessage("?", "S101", Justification = "Standard-Parameter!")]
        private void Vm_RestartApprovalProcessStarted(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Topmost is cleared so the newly started approval window can come in front;
                // Vm_PelriroCompleted sets it again.
                Topmost = false; // dass das neue Fenster im Vordergrund kommt
                Activate();
            });
        }

        [SuppressMessage("?", "IDE0060", Justification = "Standard-Parameter!")]
        [SuppressMessage("?", "S101", Justification = "Standard-Parameter!")]
        private void Vm_PelriroCompleted(object? sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                Topmost = true;
                Activate();
            });
        }
        private void DialogResultEvent(object? sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() => this.Close());
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Falht den Expander zu/auf.
        /// </summary>
        private void CollapseAllRows()
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Row details are shown only for the selection again, so clearing the selection
                // hides every detail row.
                grdApprovals.UnselectAll();
                grdApprovals.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                icoCollapseExpand.Kind = PackIconMaterialKind.ChevronDoubleDown;
                btnCollapseExpand.ToolTip = "Alle Zeilen aufklappen";
            });
        }
        /// <summary>
        /// Expandiert alle Rows.
        /// </summary>
        private void ExpandAllRows()
        {
            Dispatcher.InvokeAsync(() =>
            {
                grdApprovals.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
                icoCollapseExpand.Kind = PackIconMaterialKind.ChevronDoubleUp;
                btnCollapseExpand.ToolTip = "Alle Zeilen einklappen";
            });
        }

        /// <summary>
        /// Setzt den CountText im Paging.
        /// </summary>
        /// <param name="pageIndex">Der aktuelle PageIndex.</param>
        private void SetCountText(int pageIndex)
        {
            if (txbPagingCount != null)
            {
                if (vm?.ApprovalData != null && dataPager != null)
                {
                    int fullDataCount = vm.ApprovalData.Count();
                    // Example: pageIndex 2 with PageSize 50 gives 101-150, and with 120 items the
                    // end is capped to give "101-120 von 120".
                    int from = Math.Min((pageIndex * dataPager.PageSize) + 1, fullDataCount);
                    int to = from + dataPager.PageSize - 1;
                    if (to > fullDataCount)
                        to = fullDataCount;

                    txbPagingCount.Text = from.ToString() + "-" + to.ToString() + " von " + fullDataCount.ToString();
                    // The short delay lets the new page be laid out before the star column is
                    // resized; the resize is then sent back to the dispatcher.
                    Task.Run(async () =>
                    {
                        await Task.Delay(50);
                        // Refresh Column Size
                        MetroWindow_SizeChanged(this, null);
                    });
                }
                else
                {
                    txbPagingCount.Text = null;   
                }
            }
        }
        #endregion
    }
}

/*
 * Runs a WPF application as a command-line launcher. The first argument picks a task, and the
 * remaining arguments carry paths and flags for it. Handler builds the window for that task. When
 * the window implements the Pelriro window interface, an Autofac container is created through
 * Bootstrapper, the settings are loaded, and the container becomes the window's data context
 * before the window is shown modally. Every startup ends in Shutdown. OnExit then disposes the
 * container and the shared HTTP client helper.
 */
using Archivar.Pelriro.App.Properties;
using Archivar.Pelriro.Commands;
using Autofac;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern.Webservice.Auxiliary;
using Welbevik.Archivar.Pelriro.Auxiliary;
using Welbevik.Archivar.Pelriro.Commands;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.Startup;
using Syncfusion.Licensing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Threading.Tasks;
using Welbevik.Archivar.Settings;
using System.CodeDom.Compiler;
using MahApps.Metro;
using System.Windows.Documents;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using IContainer = Autofac.IContainer;

namespace Archivar.Pelriro.App
{
    public partial class App : Application
    {
        /// <summary>
        /// Created in the constructor so that startup, the exception helpers and the
        /// unhandled-exception handler all share one log.
        /// </summary>
        private readonly LogWriter _logWriter;

        /// <summary>
        /// Stays null unless MainWindow implements the window interface, which is why OnExit and
        /// InitSettings use null checks.
        /// </summary>
        private IContainer _container;

        public App()
        {
            // Registered in the constructor, so the licence is in place before OnStartup creates
            // any window.
            SyncfusionLicenseProvider.RegisterLicense(Welbevik.Archivar.Pdf.PdfSdkKeys.SFRegKey);
            _logWriter = new LogWriter();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                _logWriter.Log("App.OnStartup: Begonnen");

                SplashScreen splashScreen = new SplashScreen("icon.ico");

                base.OnStartup(e);

                if (e.Args.Length > 0)
                {
                    // A non-numeric first argument makes int.Parse throw; the catch logs it and
                    // the app shuts down. A number that matches no case falls through the switch,
                    // leaving MainWindow null.
                    PelriroAppCallFunctionEnum task = (PelriroAppCallFunctionEnum)int.Parse(e.Args[0]);

                    // This task never opens a window, so the splash neither auto-closes nor stays
                    // topmost, and it is closed by hand after the document is opened.
                    if (task == PelriroAppCallFunctionEnum.OpenCurrenFile)
                    {
                        splashScreen.Show(false, false);
                    }
                    else
                    {
                        splashScreen.Show(true, true);
                    }

                    switch (task)
                    {
                        case PelriroAppCallFunctionEnum.OpenApprovalsWindow:
                            _logWriter.Log("App.OnStartup --> OpenApprovalsWindow: gestartet");
                            // Expected arguments are task, a non-empty Args[1], Args[2], then an
                            // optional department flag and an optional desk flag. For example,
                            // "<task> path id true" gives isDepartmentOpen true and isDeskOpen
                            // false. A flag that is not "true" or "false" makes bool.Parse throw.
                            if (e.Args.Length >= 3)
                            {
                                bool isDepartmentOpen = false;
                                if (e.Args.Length >= 4)
                                {
                                    isDepartmentOpen = bool.Parse(e.Args[3]);
                                }
                                bool isDeskOpen = false;
                                if (e.Args.Length >= 5)
                                {
                                    isDeskOpen = bool.Parse(e.Args[4]);
                                }

                                // An empty Args[1] logs nothing and leaves MainWindow null, so the
                                // app goes straight to Shutdown.
                                if (!string.IsNullOrEmpty(e.Args[1]))
                                {
                                    InitAppTheme();

                                    Handler handler = new Handler(_logWriter);

                                    MainWindow = handler.GetApprovalWindow(e.Args[1], e.Args[2], isDepartmentOpen, isDeskOpen);
                                }
                            }
                            else
                            {
                                _logWriter.Log("App.OnStartup --> OpenApprovalsWindow: nicht genügen Argumente erhalten (>= 3)");
                            }
                            break;
                        case PelriroAppCallFunctionEnum.ExportNotCompletedInvoices:
                            _logWriter.Log("App.OnStartup --> ExportNotCompletedInvoices: gestartet");
                            if (e.Args.Length >= 3 && !string.IsNullOrEmpty(e.Args[1]))
                            {
                                InitAppTheme();

                                Handler handler = new Handler(_logWriter);

                                MainWindow = handler.GetExportNotCompletedInvoicesWindow(e.Args[1], e.Args[2]);
                            }
                            else
                            {
                                _logWriter.Log("App.OnStartup --> ExportNotCompletedInvoices: nicht genügen Argumente erhalten (>= 3) oder 2. Parameter (Mandantenpfad) leer");
                            }
                            break;
                        case PelriroAppCallFunctionEnum.OpenApprovalsWindowFromFile:
                            _logWriter.Log("App.OnStartup --> OpenApprovalsWindowFromFile: gestartet");
                            if (e.Args.Length >= 2)
                            {
                                InitAppTheme();

                                string filePath = e.Args[1];
                                // The mandant path is read out of the given file instead of coming
                                // from the arguments.
                                string mandantPath = GetMandantPathFromLocalFile(filePath);

                                Handler handler = new Handler(_logWriter);

                                MainWindow = handler.GetApprovalWindowFromFile(filePath, mandantPath);
                            }
                            else
                            {
                                _logWriter.Log("App.OnStartup --> OpenApprovalsWindowFromFile: nicht genügen Argumente erhalten (>= 2)");
                            }
                            break;
                        case PelriroAppCallFunctionEnum.OpenCurrenFile:
                            _logWriter.Log("App.OnStartup --> OpenCurrenFile: gestartet");
                            if (e.Args.Length >= 3 && !string.IsNullOrEmpty(e.Args[1]))
                            {
                                Handler handler = new Handler(_logWriter);
                                // Blocks the UI thread until the open finishes. Running the call
                                // on the thread pool keeps its continuations off the dispatcher,
                                // so the blocking wait cannot deadlock. A non-blank Key is the
                                // error text and Value is the caption.
                                KeyValuePair<string, string> resultMessage = Task.Run(async () =>
                                    await handler.OpenCurrentDocument(e.Args[1], e.Args[2])).GetAwaiter().GetResult();

                                if (!string.IsNullOrWhiteSpace(resultMessage.Key))
                                {
                                    MessageBox.Show(resultMessage.Key, resultMessage.Value,
                                        MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                            }
                            else
                            {
                                _logWriter.Log("App.OnStartup --> OpenCurrenFile: nicht genügen Argumente erhalten (>= 3) oder 2. Parameter (Mandantenpfad) leer");
                            }

                            // No window follows for this task, so the splash must be closed here
                            // or it would stay open.
                            splashScreen.Close(TimeSpan.FromMilliseconds(1));
                            break;
                    }

                    if (MainWindow != null)
                    {
                        Archivar.Pelriro.Commands.UI.Auxiliary.IArchivarPelriroWindowBase window =
                            MainWindow as Archivar.Pelriro.Commands.UI.Auxiliary.IArchivarPelriroWindowBase;

                        if (window != null)
                        {
                            // The container has to exist before InitSettings, which resolves
                            // ISettings from it. Bootstrapper receives the webservice address from
                            // the app settings and the window cast to MetroWindow.
                            _container = new Bootstrapper(Settings.Default.ApprovalWebserviceAddress, MainWindow as MetroWindow)?.Container;
                            InitSettings();

                            window.SetDataContext(_container);
                        }

                        // ShowDialog blocks until the user closes the window; only then does the
                        // code reach Shutdown.
                        MainWindow.ShowDialog();
                    }
                }
                else
                {
                    _logWriter.Log("App.OnStartup: Keine Argumente gefunden");
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "App.OnStartup()");
            }

            _logWriter.Log("App.OnStartup: Beendet");
            
            // Called on every path, including after an exception, so the process never stays alive
            // without a window.
            Shutdown();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // Any exception here is swallowed so that base.OnExit still runs.
                _container?.Dispose();
                HttpClientHelper.Dispose();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception)
            {
            }

            base.OnExit(e);
        }

        /// <summary>
        /// LoadAsync runs on a pool thread and is waited on. After that, the resolved ISettings is
        /// published to the static ArchivarSettings.Settings for code that cannot reach the
        /// container.
        /// </summary>
        private void InitSettings()
        {
            if (_container != null)
            {
                Task.Run(() =>
                    _container?.Resolve<ISettings>().LoadAsync())
                        .Wait();

                ArchivarSettings.Settings = _container?.Resolve<ISettings>();
            }
        }

        private string GetMandantPathFromLocalFile(string filePath)
        {
            return new Welbevik.Archivar.DataExtern.JsonFileService().GetMandantPathFromLocalFile(filePath);
        }

        private void InitAppTheme()
        {
            try
            {
                // A theme failure is only logged, so window creation still goes ahead.
                DesignHelper.UpdateUIDesign(ArchivarSettings.GetAppTheme(), false);
            }
            catch (Exception ex)
            {
                LogException(ex, "App.InitAppTheme()");
            }
        }

        private void LogException(Exception ex, string title)
        {
            try
            {
                // If writing the log fails, the catch falls back to a message box showing the
                // original exception's message.
                _logWriter.LogException(ex, "Fehler! " + Environment.UserName + ": " + title);
            }
            catch (Exception)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            _logWriter.LogException(e.Exception, "Fehler! " + Environment.UserName + ": " + "Application_DispatcherUnhandledException");
            // Marking the exception handled keeps the dispatcher running instead of ending the
            // process.
            e.Handled = true;
        }
    }
}

/*
 * Wires the application's services into an Autofac container in one of two shapes. The constructor
 * registers accounting, dialogs, PDF signing and handling, license, settings, error reporting and
 * the web service in every case. It adds the OCR, QR-code and document-preparation services, the
 * section view models and the settings dialog view model only when no host window is passed.
 * OnlyMinimalSettings builds a separate, much smaller container around settings, license, the key
 * service and the web service.
 */
using Autofac;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Accounting.Pelriro;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Services;
using Welbevik.Archivar.DataExtern.UI.Settings;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Documents;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Scan;
using Welbevik.Archivar.Scan.IronOcr;
using Welbevik.Archivar.Scan.QrCode;
using Welbevik.Archivar.Security;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UI;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.UIServices;
using Welbevik.Archivar.UI.ViewModels;
using MahApps.Metro.Controls;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Pdf.IronOcr;
using Welbevik.Archivar.Pdf.Syncfusion;
using Welbevik.Archivar.UIServices;
using System.IO;
using System.Reflection;
using Archivar.DataExtern.Services;
using Archivar.DataExtern.UI;
using Archivar.UIBase.Services;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Services;

namespace Welbevik.Archivar.Startup;

public class Bootstrapper
{
    /// <summary>
    /// Assigned once, at the end of the constructor; every SingleInstance registration yields one
    /// shared object within this container.
    /// </summary>
    public IContainer Container { get; private set; }

    /// <summary>
    /// Passing a window selects hosted mode; the service address is handed to the web service.
    /// </summary>
    public Bootstrapper(string serviceURL,
        MetroWindow? pelriroMainWindow = null)
    {
        ContainerBuilder builder = new();

        string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        // Read once and handed by name to the "version" constructor parameter of ExceptionUtility
        // and, in standalone mode, of the settings dialog view model.
        string version = ArchivarVersionHelper.GetVersion();

        // SingleInstance makes Autofac create one object on first resolve and give that same
        // object to every later consumer of the interface.
        builder.RegisterType<AccountingInfo>()
            .As<IAccounting>()
            .SingleInstance();
        builder.RegisterType<AccountingInterop>()
            .As<IAccountingInterop>()
            .SingleInstance();
        // Matched by constructor parameter name: this is the host window in hosted mode and null
        // when running standalone.
        builder.RegisterType<DialogService>()
            .WithParameter("window", pelriroMainWindow)
            .As<IDialogService>()
            .SingleInstance();
        builder.RegisterType<QuoVadisSwissAdvancedSoftKeySigner>()
            .As<IPdfSigner>()
            .SingleInstance();
        builder.RegisterType<PortableLicense>()
            .As<ILicense>()
            .SingleInstance();
        builder.RegisterType<SyncfusionPdfHandler>()
            .As<IPdfHandler>()
            .SingleInstance();
        builder.RegisterType<SettingsHandler>()
            .As<ISettings>()
            .SingleInstance();
        builder.RegisterType<ExceptionUtility>()
            .As<IExceptionUtility>()
            .WithParameter("version", version)
            .SingleInstance();

        // Standalone mode only. With a host window none of these interfaces is registered, so
        // resolving any of them from that container fails.
        if (pelriroMainWindow == null)
        {
            builder.RegisterType<IronOcrTextScanEngine>()
                .As<ITextScanEngine>()
                .SingleInstance();
            builder.RegisterType<ZXingQrCodeLibScanEngine>()
                .As<IQrCodeScanEngine>()
                .SingleInstance();

            builder.RegisterType<IronOcrProcessing>()
                .As<IOCRProcessing>()
                .SingleInstance();
            builder.RegisterType<OcrProgressDialog>()
                .As<IOcrProgressDialog>()
                .SingleInstance();
            builder.RegisterType<QrCodeSelector>()
                .As<IQrCodeSelector>()
                .SingleInstance();
            builder.RegisterType<PdfInteractor>()
                .As<IPdfInteractor>()
                .SingleInstance();
            builder.RegisterType<PresetsService>()
                .As<IPresetsService>()
                .SingleInstance();
            builder.RegisterType<DocumentPreparingService>()
                .As<IDocumentPreparingService>()
                .SingleInstance();
            builder.RegisterType<ManualDocumentsSelector>()
                .As<IDocumentsSelector>()
                .SingleInstance();
            builder.RegisterType<DefaultMandantSelector>()
                .As<IMandantSelector>()
                .SingleInstance();
            builder.RegisterType<TextScanService>()
                .As<ITextScanService>()
                .SingleInstance();
            builder.RegisterType<QrScanService>()
                .As<IQrScanService>()
                .SingleInstance();
        }

        // Registered in both modes, between the two standalone-only blocks.
        builder.RegisterType<DocumentService>()
            .As<IDocumentService>()
            .SingleInstance();
        if (pelriroMainWindow == null)
        {
            // Registrations without SingleInstance produce a new object on each resolve.
            // SectionPelriroViewModel is the one section view model that is shared, so every
            // consumer sees the same state.
            builder.RegisterType<MainWindowViewModel>();
            builder.RegisterType<SectionOCRViewModel>();
            builder.RegisterType<SectionOpenViewModel>();
            builder.RegisterType<SectionEditViewModel>();
            builder.RegisterType<SectionPelriroViewModel>()
                .SingleInstance();
            builder.RegisterType<SectionProcessingViewModel>();
            builder.RegisterType<ToolBarViewModel>();
        }
        builder.RegisterType<ApprovalSelector>()
            .As<IApprovalSelector>()
            .SingleInstance();

        // Bound in both modes, so IERPInteraction always resolves to NoERPInteraction here.
        builder.RegisterType<NoERPInteraction>()
            .As<IERPInteraction>()
            .SingleInstance();

        builder.RegisterType<LicenseService>()
            .As<ILicenseService>()
            .SingleInstance();
        builder.RegisterType<ExternCustomerSymmetricKeyService>()
            .As<ICustomerSymmetricKeyService>()
            .SingleInstance();

        builder.RegisterType<JsonResponseParser>()
            .As<IResponseParser>()
            .SingleInstance();
        // An empty address keeps the web service's own one.
        builder.RegisterType<Webservice>()
            .As<IExternWebservice>()
            .WithParameter("webserviceAddress", serviceURL)
            .SingleInstance();
        // No SingleInstance, so each consumer receives its own JsonFileService.
        builder.RegisterType<JsonFileService>()
            .As<IJsonFileService>();


        // The settings dialog view model exists only in standalone mode;
        // ViewModelProvider.GetSettings relies on this registration.
        if (pelriroMainWindow == null)
        {
            builder.RegisterType<ExternSettingsDialogViewModel>()
                .As<ISettingsViewModel>()
                .WithParameter("version", version);
        }

        // Build fixes the registrations; anything added to the builder afterwards would not reach
        // Container.
        Container = builder.Build();
    }

    /// <summary>
    /// Returns a new container instead of setting Container, so it can be used without constructing
    /// a Bootstrapper.
    /// </summary>
    public static IContainer OnlyMinimalSettings()
    {
        // nur Einstellungen für Extern, zur Sicherheit der Webservice-Konfiguration
        ContainerBuilder builder = new();

        string version = ArchivarVersionHelper.GetVersion();

        builder.RegisterType<SettingsHandler>()
            .As<ISettings>()
            .SingleInstance();
        builder.RegisterType<ExceptionUtility>()
            .As<IExceptionUtility>()
            .WithParameter("version", version)
            .SingleInstance();

        builder.RegisterType<PortableLicense>()
            .As<ILicense>()
            .SingleInstance();
        builder.RegisterType<LicenseService>()
            .As<ILicenseService>()
            .SingleInstance();

        builder.RegisterType<ExternCustomerSymmetricKeyService>()
            .As<ICustomerSymmetricKeyService>()
            .SingleInstance();

        builder.RegisterType<JsonResponseParser>()
            .As<IResponseParser>()
            .SingleInstance();
        // IDialogService and IJsonFileService are not registered in this container, so those
        // constructor parameters are supplied as null by name instead of being resolved. No
        // webserviceAddress parameter is passed here.
        builder.RegisterType<Webservice>()
            .As<IExternWebservice>()
            .SingleInstance()
            .WithParameter("dialogService", null)
            .WithParameter("jsonFileService", null);

        return builder.Build();
    }
}

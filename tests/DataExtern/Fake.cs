/*
 * Builds fake interface implementations through DispatchProxy: every call lands in Invoke, which
 * looks up a handler by the method's name and passes it the raw argument array. A handler's result
 * is returned as it is, or wrapped by Task.FromResult for a Task<T> method. With no handler, or a
 * handler returning null, the return type's default is used instead. ConfirmingDialogService and
 * MemorySettings are written by hand for two interfaces whose members need fixed answers or state
 * kept between calls.
 */
using System.Reflection;

namespace Archivar.Tests.DataExtern;

/// <summary>
/// An interface whose members answer from the given handlers by member name, and with empty
/// values (completed tasks, null, false, 0) otherwise.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    /// <summary>
    /// Keyed by method name only, so overloads of one name share a handler; property getters are
    /// reached by their accessor names such as get_X.
    /// </summary>
    private Dictionary<string, Func<object[], object>> _handlers;

    public static T Create(Dictionary<string, Func<object[], object>> handlers = null)
    {
        // DispatchProxy.Create returns the interface type backed by a generated class derived from
        // Fake<T>; the cast through object reaches that instance's handlers field.
        var fake = DispatchProxy.Create<T, Fake<T>>();
        ((Fake<T>)(object)fake)._handlers = handlers ?? new();
        return fake;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        var type = method.ReturnType;
        // A missing handler gives null, which the branches below replace with a default for the
        // return type.
        var result = _handlers.TryGetValue(method.Name, out var handler) ? handler(args) : null;
        // For a plain Task the handler must return a Task itself; null becomes a completed task.
        if (type == typeof(Task))
            return result ?? Task.CompletedTask;
        // For Task<T>, Task.FromResult is built for T by reflection, since T is only known at run
        // time; the handler returns the T value, and null becomes default(T), e.g. 0 for Task<int>
        // or null for Task<string>.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()[0])
                .Invoke(null, new[] { result ?? (type.GetGenericArguments()[0].IsValueType ? Activator.CreateInstance(type.GetGenericArguments()[0]) : null) });
        // Value return types get a zero instance, e.g. false for bool, while void and reference
        // types get null.
        return result ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
    }
}

/// <summary>A dialog service that confirms every question, shows nothing and keeps the error messages.</summary>
internal class ConfirmingDialogService : Welbevik.Archivar.UIServices.IDialogService
{
    /// <summary>
    /// Collects the message of each ShowError call so a test can read them; the other calls keep
    /// nothing.
    /// </summary>
    public List<string> Errors { get; } = new();
    public MahApps.Metro.Controls.MetroWindow MainWindow => null;
    public MahApps.Metro.Controls.Dialogs.MetroDialogSettings DialogSettings => null;
    public Task ShowError(string title, string message, int maxWidth = 0, bool wait = true) { Errors.Add(message); return Task.CompletedTask; }
    public Task ShowMessage(string title, string message, Action additionalCloseAction = null, int maxWidth = 0, bool wait = false) => Task.CompletedTask;
    /// <summary>
    /// Always true, so any step that waits on a confirmation goes ahead.
    /// </summary>
    public Task<bool> ShowConfirmation(string title, string message, int maxWidth = 0, Action<bool> additionalCloseAction = null) => Task.FromResult(true);
    public Task<bool> ShowConfirmationWithPreviousAbort(string title, string message, int maxWidth = 0) => Task.FromResult(true);
    public Task<bool?> ShowConfirmationWithAbort(string title, string message, int maxWidth = 0, Action<bool> additionalCloseAction = null) => Task.FromResult<bool?>(true);
    /// <summary>
    /// Returns the enum's default value whatever the module flag is.
    /// </summary>
    public Task<Welbevik.Archivar.Documents.RestartApprovalDocumentOptions> GetRestartDocumentOption(bool isApprovalModuleActive) => Task.FromResult(default(Welbevik.Archivar.Documents.RestartApprovalDocumentOptions));
    public Task<MahApps.Metro.Controls.Dialogs.ProgressDialogController> ShowProgressAsync(string title, string message, bool ownerCanCloseWithDialog = true, bool isIndeterminate = false) => Task.FromResult<MahApps.Metro.Controls.Dialogs.ProgressDialogController>(null);
    public Task HideAllVisibleDialogs() => Task.CompletedTask;
    public Task HideProgress(MahApps.Metro.Controls.Dialogs.ProgressDialogController controller) => Task.CompletedTask;
}

/// <summary>Settings held in memory; the preset of every mandant path is Preset.</summary>
internal class MemorySettings : Welbevik.Archivar.Settings.ISettings
{
    /// <summary>
    /// Returned by GetPresetFromMandantPathAsync for every mandant path, whatever the flags.
    /// </summary>
    public Welbevik.Archivar.Presets.MandantPreset Preset { get; set; }
    public string EmailAttachmentName { get; set; }
    public string EmailSubjectText { get; set; }
    public bool SelectAllPages { get; set; }
    public bool PreferDocumentCopy { get; set; }
    public bool ShowDocumentOpenModeDialog { get; set; }
    public bool IsLoggingActive { get; set; }
    public Welbevik.Archivar.Settings.AppTheme AppTheme { get; set; }
    public bool IsPelriroLoggingActive { get; set; }
    public bool IsNewEncryption { get; set; }
    public List<Welbevik.Archivar.Presets.MandantPreset> Presets { get; set; } = new();
    public List<Welbevik.Archivar.Settings.SMTPSetting> SMTPSettings { get; set; } = new();
    public Welbevik.Archivar.Settings.ExportFilingData ExportData { get; set; }
    /// <summary>
    /// Load and save do nothing; the properties themselves are the stored state.
    /// </summary>
    public Task LoadAsync() => Task.CompletedTask;
    public Task SaveAsync() => Task.CompletedTask;
    public Task SetIsLoggingActiveAsync() => Task.CompletedTask;
    public Welbevik.Archivar.Settings.AppTheme GetAppTheme() => AppTheme;
    public Task<Welbevik.Archivar.Presets.MandantPreset> GetPresetFromMandantPathAsync(string mandantPath, bool reloadSettings = true, bool onlyLoadMandantPathPreset = false) => Task.FromResult(Preset);
    /// <summary>
    /// These throw NotSupportedException, so a test that reaches one fails at once.
    /// </summary>
    public void ImportExport(string path, bool isImport) => throw new NotSupportedException();
    public Task SaveFreeTextAnnotationSettingsAsync(Welbevik.Archivar.Settings.FreeTextAnnotationSettings settings) => throw new NotSupportedException();
    public Task<Welbevik.Archivar.Settings.FreeTextAnnotationSettings> GetFreeTextAnnotationSettingsAsync() => throw new NotSupportedException();
    public Welbevik.Archivar.Settings.ApprovalsOverviewSettings ApprovalsOverviewSettings { get; set; } = new();
    /// <summary>
    /// Keeps the given object, which the getter below then hands back.
    /// </summary>
    public Task SaveApprovalsOverviewSettingsAsync(Welbevik.Archivar.Settings.ApprovalsOverviewSettings settings) { ApprovalsOverviewSettings = settings; return Task.CompletedTask; }
    public Task<Welbevik.Archivar.Settings.ApprovalsOverviewSettings> GetApprovalsOverviewSettingsAsync() => Task.FromResult(ApprovalsOverviewSettings);
}

using Welbevik.Archivar;
using Welbevik.Archivar.Security;

namespace Archivar.Tests.Core;

/// <summary>
/// Points the program's AppData folder (ApplicationData: XDG_CONFIG_HOME on Linux) at a temp folder
/// for the whole test run, before any test starts.
/// </summary>
public static class TempAppData
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "archivar-tests-" + Environment.ProcessId);

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
    }

    public static string SettingsFile => Path.Combine(Root, "Welbevik", "Archivar", "Settings.xml");
}

public class FixedKeyService : ICustomerSymmetricKeyService
{
    public string Key { get; set; } = "customer-key";
    public void LoadKey() { }
}

public class RecordingExceptionUtility : IExceptionUtility
{
    public List<string> Logged { get; } = new();
    public bool IsLoggingActive { get; set; }
    public string LogPath => null;
    public void LogException(Exception ex, string text) => Logged.Add(text + ": " + ex.Message);
}


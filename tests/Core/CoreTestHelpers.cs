using Welbevik.Archivar;
using Xunit;
using Welbevik.Archivar.Security;

namespace Archivar.Tests.Core;

/// <summary>
/// Points the program's AppData folder (ApplicationData: XDG_CONFIG_HOME on Linux) at one temp folder
/// for the whole test run; tests that use it share the "AppData" collection.
/// </summary>
public static class TempAppData
{
    public static readonly string Root = Init();

    private static string Init()
    {
        var dir = Path.Combine(Path.GetTempPath(), "archivar-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        return dir;
    }

    public static string SettingsFile => Path.Combine(Root, "Welbevik", "Archivar", "Settings.xml");
}

[CollectionDefinition("AppData", DisableParallelization = true)]
public class AppDataCollection { }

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

/// <summary>
/// A stand-in for any interface: records each call and answers from On[methodName], else with a
/// default (completed task, default value).
/// </summary>
public class Fake : System.Reflection.DispatchProxy
{
    public Dictionary<string, Func<object[], object>> On { get; } = new();
    public List<(string Name, object[] Args)> Calls { get; } = new();

    public static T Create<T>(out Fake fake)
    {
        var proxy = Create<T, Fake>();
        fake = (Fake)(object)proxy;
        return proxy;
    }

    protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
    {
        lock (Calls) Calls.Add((method.Name, args));
        if (On.TryGetValue(method.Name, out var answer))
            return answer(args);
        var type = method.ReturnType;
        if (type == typeof(Task))
            return Task.CompletedTask;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var result = type.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result).Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
        }
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}

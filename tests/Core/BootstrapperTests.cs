using Autofac;
using Autofac.Core;
using Welbevik.Archivar.Startup;
using Xunit;

namespace Archivar.Tests.Core;

public class BootstrapperTests
{
    /// <summary>
    /// The standalone container (new Bootstrapper(url)) can't be built in a test: its constructor takes the
    /// host's MetroWindow, and compiling it loads PresentationFramework, which does not run here. The
    /// minimal container it builds for the web service configuration is resolved service by service.
    /// </summary>
    [Fact]
    public void EveryServiceOfTheMinimalContainerResolves()
    {
        using var container = Bootstrapper.OnlyMinimalSettings();

        var services = container.ComponentRegistry.Registrations.SelectMany(r => r.Services).OfType<TypedService>().ToList();

        Assert.All(services, service => Assert.NotNull(container.Resolve(service.ServiceType)));
        Assert.Contains(services, s => s.ServiceType == typeof(Welbevik.Archivar.DataExtern.Webservice.IExternWebservice));
    }
}

/*
 * Hands out view models by resolving them from an Autofac container built elsewhere.
 */
using System;
using Autofac;
using Welbevik.Archivar.UI;
using Welbevik.Archivar.UI.ViewModels;

namespace Welbevik.Archivar.Startup;

public class ViewModelProvider : IViewModelProvider
{
    private IContainer _container;

    public ViewModelProvider(IContainer container)
    {
        // Fails at construction, not at the first resolve.
        _container = container ?? throw new ArgumentNullException();
    }

    public T GenericViewModel<T>()
    {
        return _container.Resolve<T>();
    }

    public ISettingsViewModel GetSettings()
    {
        return _container.Resolve<ISettingsViewModel>();
    }
}

using Archivar.Sage50.Commands.UI.Auxiliary;

namespace Archivar.Pelriro.Commands.UI.Auxiliary
{
    /// <summary>
    /// The Pelriro name of IArchivarSage50WindowBase: windows that receive their view model from the Autofac container.
    /// </summary>
    public interface IArchivarPelriroWindowBase : IArchivarSage50WindowBase
    {
    }
}

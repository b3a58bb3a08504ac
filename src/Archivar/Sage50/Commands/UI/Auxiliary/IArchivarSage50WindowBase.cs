/*
 * Lets a window be given an Autofac container through SetDataContext.
 */
using Autofac;

namespace Archivar.Sage50.Commands.UI.Auxiliary
{
    public interface IArchivarSage50WindowBase
    {
        void SetDataContext(IContainer container);
    }
}
